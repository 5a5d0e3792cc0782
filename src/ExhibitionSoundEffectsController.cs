/*
 * Plays hover and click sounds, each on its own new GameObject with an AudioSource, so overlapping
 * plays do not cut each other off.
 */
using UnityEngine;

public class ExhibitionSoundEffectsController : MonoBehaviour
{
    [SerializeField] AudioClip _buttonHover;
    [SerializeField] AudioClip _buttonClick;

    public void PlayButtonHover()
    {
        var source = CreateSource();
        source.clip = _buttonHover;
        ConfigureDestroyAndPlay(source);
    }

    public void PlayButtonClick()
    {
        var source = CreateSource();
        source.clip = _buttonClick;
        ConfigureDestroyAndPlay(source);
    }

    AudioSource CreateSource() 
    {
        var go = new GameObject("AudioSource");
        return go.AddComponent<AudioSource>();
    }

    void ConfigureDestroyAndPlay(AudioSource source) 
    {
        // Destruction is scheduled after the clip's length, which requires the clip field to be
        // assigned.
        UnityEngine.Object.Destroy(source.gameObject, source.clip.length);
        source.Play();
    }
}
