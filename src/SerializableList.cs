/*
 * Wraps a list so Newtonsoft.Json writes it as an object's "list" field.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

[System.Serializable]
public class SerializableList<T>
{
    [JsonProperty] public List<T> list;
}
