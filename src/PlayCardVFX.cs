using UnityEngine;

public class PlayCardVFX : MonoBehaviour
{

    private ParticleSystem contactFX;
    // Start is called before the first frame update
    void Start()
    {
        // Looked up once by name. An active object called "ContactFX" with a ParticleSystem must
        // exist when this runs, and all cards share that one system.
        contactFX = GameObject.Find("ContactFX").GetComponent<ParticleSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    
    public void PlayContactFX(){
        contactFX.transform.position = transform.position;
        contactFX.Play();
    }
}
