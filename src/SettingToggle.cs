/*
 * Holds one settings toggle's control and its unselected and selected graphics, and plays the
 * shared click sound on every click.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SettingToggle : MonoBehaviour, IPointerClickHandler
{
    public int Index;
    public Toggle Toggle;
    public GameObject Normal;
    public GameObject Selected;

    public void OnPointerClick(PointerEventData eventData)
    {
        CommonAudioResManager.Instance.PlayAudio("Audio/ClickUIBtn");
    }
}
