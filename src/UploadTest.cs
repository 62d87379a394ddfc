/*
 * Uploads the assigned audio clip once, when the component starts.
 */
using UnityEngine;

public class UploadTest : MonoBehaviour
{
    public AudioClip audioClip;
    void Start()
    {
        RequestManager.Instance.UploadAudio(audioClip);
    }
}
