using UnityEngine;

public class UI_Fader : MonoBehaviour     //sits on the parent of a UI element, fades its children in and out
{
    /// <summary>
    /// Starts faded, and Start hides all children to match.
    /// </summary>
    bool faded = true;

    public bool Faded
    {
        get { return faded; }
    }

    void Start()
    {
        ShowChildren(!faded);
    }

    public void Fade() //fades in if faded, out if not
    {
        // Each call flips the state, so callers check Faded first.
        faded = !faded;
        ShowChildren(!faded);
    }

    void ShowChildren(bool show)
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(show);
        }
    }
}
