/*
 * Turns a speed into a volume or pitch by dividing it by a configured maximum, capping the
 * fraction at 1 and sampling an animation curve at that fraction. Sliding and gum use m_maxSpeed,
 * vertical hits use m_maxVerticalSpeed and wind uses m_maxWindSpeed. The volume getters return 0
 * while Game.Instance.Muted is set, but the pitch getters ignore it. The sound names, hit pitches
 * and goal-hum settings are not read by these methods.
 */
using UnityEngine;

public class AudioController : MonoBehaviour {
    public AnimationCurve m_volumeOverSpeed; // Y is volume, X is speed (time)
	public AnimationCurve m_pitchOverSpeed; // Y is pitch, X is speed (time)
    public AnimationCurve m_hitVolumeOverVerticalSpeed; // Y is volume, X is speed (time)
    public AnimationCurve m_gumVolumeOverSpeed; // Y is volume, X is speed (time)

    public float m_maxSpeed = 18.0f;
    public float m_maxVerticalSpeed = 1.0f;

    public string m_windSoundName;
    public AnimationCurve m_windPitchOverSpeed; // Y is pitch, X is speed (time)

    // Sliding sounds
    public string m_slideSoundLightGlass = "Slide1";
    public string m_slideSoundMediumGlass = "Slide1";
    public string m_slideSoundHeavyGlass = "Slide1";
    public string m_slideSoundMetal = "Slide1";
    public string m_slideSoundPlastic = "Slide1";

    public float m_hitPitchLight = 1.5f;
    public float m_hitPitchMedium = 1.0f;
    public float m_hitPitchHeavy = 0.7f;

    // Vertical hit sounds
    public string m_hitSoundGlass = "ShakeTap1_05_general";
    public string m_hitSoundMetal = "ShakeTap1_05_general";
    public string m_hitSoundPlastic = "ShakeTap1_05_general";

    // Gum sound
    public string m_gumSound = "ShakeTap1_05_general";

    public string m_goalHumSound = "GoalShineHum";
    public float m_goalHumFadeInSpeed = 0.5f;
    public float m_goalHumFadeOutSpeed = 0.8f;
    public float m_goalHumVolumeCap = 1.0f;

    public float m_maxWindSpeed = 6.0f;

    public float GetVolumeForSliding(float velocity)
	{
        // The mute check comes first, so a muted game gets 0 whatever the curve holds.
        if (Game.Instance.Muted)
        {
            return 0f;
        }

        // Only the upper end is capped: with m_maxSpeed 18, a velocity of 9 samples the curve at
        // 0.5, and a velocity of 36 gives 2, which is capped to 1.
        float percentage = velocity / m_maxSpeed;
        percentage = Mathf.Min(1.0f, percentage);

        return m_volumeOverSpeed.Evaluate(percentage);
	}

	public float GetPitchForSliding(float velocity)
	{
		// Unlike the volume getters, this has no mute check, so it returns a pitch even when
		// muted.
		float percentage = velocity / m_maxSpeed;
		percentage = Mathf.Min (1.0f, percentage);

		return m_pitchOverSpeed.Evaluate (percentage);
	}

    public float GetVolumeForGum(float velocity)
    {
        if (Game.Instance.Muted)
        {
            return 0f;
        }

        float percentage = velocity / m_maxSpeed;
        percentage = Mathf.Min(1.0f, percentage);

        return m_gumVolumeOverSpeed.Evaluate(percentage);
    }

    public float GetVerticalVolume(float velocity)
    {
        if (Game.Instance.Muted)
        {
            return 0f;
        }

        // With the default m_maxVerticalSpeed of 1, the velocity is used directly, so 0.4 samples
        // the curve at 0.4 and anything above 1 is capped to 1.
        float percentage = velocity / m_maxVerticalSpeed;
        percentage = Mathf.Min(1.0f, percentage);

        return m_hitVolumeOverVerticalSpeed.Evaluate(percentage);
    }

    public float GetPitchForWind(float velocity)
    {
        // With the default m_maxWindSpeed of 6, a velocity of 3 samples the wind pitch curve at
        // 0.5.
        float percentage = velocity / m_maxWindSpeed;
        percentage = Mathf.Min(1.0f, percentage);

        return m_windPitchOverSpeed.Evaluate(percentage);
    }
}
