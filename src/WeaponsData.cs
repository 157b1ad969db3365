/*
 * Keeps weapon settings loaded from TitleData in a singleton. The first instance survives scene
 * loads, while a later duplicate destroys itself, and so does any instance created before
 * TitleData has loaded. GetSetting turns the base entry for a type into a tank-specific copy
 * scaled by that tank's stats.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class WeaponsData : MonoBehaviour {

	public static WeaponsData Instance;
	[SerializeField]
	private WeaponSettings[] settings;

	// Use this for initialization
	void Awake() {
		if (Instance == null)
			Instance = this;
		else {
			DestroyImmediate(gameObject);
			return;
		}
		if (TitleData.loaded) settings = TitleData.GetWeaponSettings();
		else {
			DestroyImmediate(gameObject);
			return;
		}
		DontDestroyOnLoad(gameObject);
	}

	/// <summary>
	/// Returns damage from the first entry of that type, or 0 when none matches.
	/// </summary>
	public float GetForce(WeaponType type) {
		for (int i = 0; i < settings.Length; i++) {
			if (settings[i].type == type)
				return settings[i].damage;
		}
		return 0f;
	}
	
	public WeaponSettings GetSetting(WeaponType weaponType, UIStats stat) {
		WeaponSettings setting;
		// An unknown type falls back to this entry with empty curves.
		setting = new WeaponSettings() { delayCurve = new AnimationCurve(), burstCurve = new AnimationCurve(), waitCurve = new AnimationCurve() };
		for (int i = 0; i < settings.Length; i++) {
			if (settings[i].type == weaponType) {
				setting = settings[i];
				break;
			}
		}
		// Curves are sampled at fireSpeed over its maximum, so 6 of 10 samples at 0.6; damage is
		// multiplied by attack and burst is truncated to an int.
		return new WeaponSettings() {
			type = setting.type,
			damage = setting.damage * stat.attack,
			burst = (int)setting.burstCurve.Evaluate(stat.fireSpeed / TitleData.MaxStatValues.fireSpeed),
			delay = setting.delayCurve.Evaluate(stat.fireSpeed / TitleData.MaxStatValues.fireSpeed),
			wait = setting.waitCurve.Evaluate(stat.fireSpeed / TitleData.MaxStatValues.fireSpeed),
			speed = setting.speed,
			minSpeed = setting.minSpeed,
			maxSpeed = setting.maxSpeed,
			speedError = setting.speedError,
			acceleration = setting.acceleration,
			minError = setting.minError,
			maxError = setting.maxError,
			errorTime = setting.errorTime,
			autoAimDistance = setting.autoAimDistance,
			autoAimRange = setting.autoAimRange,
			shootOnRelease = setting.shootOnRelease,
			lifeTime = setting.lifeTime,
			sound = setting.sound
		};
	}

}
