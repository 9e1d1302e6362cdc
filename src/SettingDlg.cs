/*
 * Shows the settings popup: stored audio, blur, shock and quality settings are copied into the
 * controls each time it opens. Each control change is written straight back to LocalDB, and volume
 * changes also go to AudioPlayer at once. Closing the popup persists everything through
 * saveAudioSet followed by save.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingDlg : BasePopupUI
{
	public Slider musicSlider;
	public Slider soundSlider;
	public Toggle blurToggle;
	public Toggle shockToggle;
	public Toggle highQualityToggle;
	public Toggle mediumQualityToggle;
	public RectTransform musicHandle;
	public RectTransform soundHandle;
	public override void show(System.Action showCompleteEvent = null)
	{
		base.show(showCompleteEvent);
		// Both slider handles get the music handle's position with x set to -9, so they start from
		// the same spot before init assigns the slider values.
		Vector2 pos = musicHandle.anchoredPosition;
		pos.x = -9;
		musicHandle.anchoredPosition = pos;
		soundHandle.anchoredPosition = pos;
		init();
	}
	public override void hide(System.Action hideCompleteEvent = null)
	{
		base.hide(hideCompleteEvent);
		LocalDB.saveAudioSet();
		LocalDB.save();
	}
	public void onClick(GameObject obj)
	{
		switch (obj.name) {
		case "Btn-Close":
			hide();
			break;
		}
	}
	private void init()
	{
		musicSlider.value = LocalDB.musicVolume;
		soundSlider.value = LocalDB.soundVolume;
		blurToggle.isOn = LocalDB.blurState;
		shockToggle.isOn = LocalDB.shockState;
		// The two quality toggles are driven by the single high-quality flag, so exactly one of
		// them is set on.
		highQualityToggle.isOn = LocalDB.isHightQuality();
		mediumQualityToggle.isOn = !LocalDB.isHightQuality();
	}
	public void musicValueChange(float value)
	{
		// The value is stored and applied to playback immediately, so the change is audible while
		// dragging, before hide saves it.
		LocalDB.updateMusicVol(value);
		AudioPlayer.instance.setMusicVolume(value);
	}
	public void soundValueChange(float value)
	{
		LocalDB.updateSoundVol(value);
		AudioPlayer.instance.setSoundVolume(value);
	}
	public void blurValueChange(bool state)
	{
		LocalDB.updateBlurState(state);
	}
	public void shockValueChange(bool state)
	{
		LocalDB.updateShockState(state);
	}
	public void highQualityValueChange(bool state)
	{
		LocalDB.updateHighQuality(state);
	}
	public void mediumQualityValueChange(bool state)
	{
		// Medium quality being on means high quality is off, so the stored flag is the inverse of
		// the toggle state.
		LocalDB.updateHighQuality(!state);
	}

	public override void HideAnimationEnd()
	{
		base.HideAnimationEnd();
	}
}
