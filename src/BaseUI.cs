/*
 * Shows and hides a screen by activating or deactivating its object, keeping isShow in step; the
 * animation-end hooks run at once, before the completion callback, so subclasses react by
 * overriding them.
 */
using UnityEngine;

public class BaseUI : MonoBehaviour
{
    // A getter, because subclasses declare their own Awake.
    public Transform trans
    {
        get { return transform; }
    }

    public bool isShow;

    public virtual void show(System.Action showCompleteEvent = null)
    {
        gameObject.SetActive(true);
        isShow = true;
        ShowAnimationEnd();
        if (showCompleteEvent != null)
        {
            showCompleteEvent();
        }
    }

    public virtual void hide(System.Action hideCompleteEvent = null)
    {
        isShow = false;
        gameObject.SetActive(false);
        HideAnimationEnd();
        if (hideCompleteEvent != null)
        {
            hideCompleteEvent();
        }
    }

    public virtual void ShowAnimationEnd()
    {
    }

    public virtual void HideAnimationEnd()
    {
    }
}
