/*
 * Reads a memory stream into a string, but only when the encoding is the UTF8 instance; any other
 * encoding returns an empty string.
 */
using System.IO;
using System.Text;

public static class CommunicationUtils
{
    public static string StreamToString(MemoryStream ms, System.Text.Encoding encoding)
    {
        string bodyString = "";

        if (encoding == Encoding.UTF8)
        {
            using (var reader = new StreamReader(ms, encoding))
            {
                bodyString = reader.ReadToEnd();
            }
        }
        return bodyString;
    }
}
