/*
 * Shows a quest completion banner that slides, scales and fades in with particles and a fanfare,
 * and disables other UI while it is up. Close animates it back out. Open can defer OpenBanner
 * through EventScheduler. The three tween ids are kept so every open, close and destroy stops the
 * running tweens before starting new ones. Escape closes the banner only after the opening slide
 * has finished.
 */
using QuateVia;
using QuateVia.player;
using QuateVia.sound;
using QuateVia.ui;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.adventuremap
{
	public class QuestCompletionBanner : MonoBehaviour
	{
		[SerializeField]
		private float tweenDuration = 1f;
		[SerializeField]
		private AudioClip fanfareSound;
		[SerializeField]
		private ParticleSystem particles;
		[SerializeField]
		private GameObject contents;

		/// <summary>
		/// The pivot y the contents start from when opening and return to when closing. Tweening
		/// between this and the stored pivot slides the contents by the difference in pivot times
		/// their height; for example, 0.75 to 0.5 is a quarter of their height.
		/// </summary>
		private const float hiddenPivot = 0.75f;
		/// <summary>
		/// Captured in Awake, before any tween changes the pivot, so it always holds the layout's
		/// resting pivot.
		/// </summary>
		private Vector2 contentPivot;
		/// <summary>
		/// A value of 0 means no tween is tracked. StopTweens stops only the ids that are greater
		/// than 0, then resets them to 0.
		/// </summary>
		private int animTweenID, fadeTweenID, scaleTweenID;
		private QuestAsset.QuestRewardType rewardType;
		/// <summary>
		/// Becomes true only when the opening pivot tween completes. It is cleared again on every
		/// open and close.
		/// </summary>
		private bool canClose;

		void Awake()
		{
			this.contentPivot = contents.GetComponent<RectTransform>().pivot;
			// Subscribed here and removed in OnDestroy. The handler returns true only when it
			// actually closed the banner.
			GInput.OnEscapePressedEvent += OnEscapePressed;
		}

		private bool OnEscapePressed()
		{
			if (canClose)
			{
				Close();
				return true;
			}
			return false;
		}

		void OnDestroy()
		{
			StopTweens();
			GInput.OnEscapePressedEvent -= OnEscapePressed;
		}

		void StopTweens()
		{
			if (GoKitLite.HasInstance)
			{
				if (animTweenID > 0)
				{
					GoKitLite.instance.stopTween(animTweenID, false);
					animTweenID = 0;
				}
				if (fadeTweenID > 0)
				{
					GoKitLite.instance.stopTween(fadeTweenID, false);
					fadeTweenID = 0;
				}
				if (scaleTweenID > 0)
				{
					GoKitLite.instance.stopTween(scaleTweenID, false);
					scaleTweenID = 0;
				}
			}
		}

		public void Open(float bannerDelay, QuestAsset.QuestRewardType rewardType)
		{
			this.rewardType = rewardType;

			// A delay of zero or less opens the banner in the same call.
			if (bannerDelay > 0)
				EventScheduler.Instance.ScheduleEvent(OpenBanner, bannerDelay);
			else
				OpenBanner();
		}

		private void OpenBanner()
		{
			this.canClose = false;
			gameObject.SetActive(true);
			// Turning on the blocking graphic makes the banner catch clicks aimed at anything
			// behind it.
			GetComponent<EmptyBlockingGraphic>().raycastTarget = true;

			// show particles
			var emitter = particles.main;
			emitter.simulationSpeed = 1;
			particles.Play();

			// disable other ui
			GUIHandler.DisabledUIObjects = true;

			// Stop navigating so that avatar doesn't start walking when the user clicks the close button
			AvatarNavigator.Instance.StopNavigating();

			StopTweens();

			// open
			var rt = contents.GetComponent<RectTransform>();
			// Snaps the contents to the hidden pivot first, so the tween always slides from the
			// same starting point.
			rt.pivot = new Vector2(contentPivot.x, hiddenPivot);
			var prop = new Vector2TweenProperty(rt, "pivot", this.contentPivot);
			var anim = GoKitLite.instance.propertyTween(prop, this.tweenDuration)
				.setEaseFunction(GoKitLiteEasing.Exponential.EaseOut);
			this.animTweenID = anim.getId();
			// Only after this completion handler runs can Escape close the banner.
			anim.setCompletionHandler((tr) => { this.canClose = true; });


			// let it bounce and wobble
			rt.localScale = Vector3.one;
			// scale up from 0.1f
			this.scaleTweenID = GoKitLite.instance.scaleFrom(rt, tweenDuration, new Vector3(0.1f, 0.1f, 0.1f))
				.setEaseFunction(GoKitLiteEasing.Back.EaseOut)
				.getId();

			// fade in
			var cg = GetComponent<CanvasGroup>();
			cg.interactable = true;
			// Starts fully transparent, then fades to opaque over tweenDuration.
			cg.alpha = 0;
			var fade = new FloatTweenProperty(cg, "alpha", 1f);
			this.fadeTweenID = GoKitLite.instance.propertyTween(fade, this.tweenDuration)
				.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).getId();

			// sound
			if (fanfareSound != null)
			{
				SoundEngine.Instance.Play(fanfareSound);
			}
		}

		/// <summary>
		/// A direct call closes the banner whether or not canClose is set. Only the Escape path
		/// checks it.
		/// </summary>
		public void Close()
		{
			this.canClose = false;
			GetComponent<EmptyBlockingGraphic>().raycastTarget = false;

			StopTweens();

			// hide particles
			particles.Stop();
			var emitter = particles.main;
			// Emission stops, and doubling the simulation speed clears the remaining particles
			// faster.
			emitter.simulationSpeed = 2;

			// close
			var rt = contents.GetComponent<RectTransform>();
			var prop = new Vector2TweenProperty(rt, "pivot", new Vector2(contentPivot.x, hiddenPivot));
			var anim = GoKitLite.instance.propertyTween(prop, this.tweenDuration);
			this.animTweenID = anim.getId();
			// The banner is deactivated only when the slide-out tween completes, not straight
			// away.
			anim.setCompletionHandler((tr) => { gameObject.SetActive(false); });

			// enable other ui
			GUIHandler.DisabledUIObjects = false;

			// scale down to 0.5f
			this.scaleTweenID = GoKitLite.instance.scaleTo(rt, this.tweenDuration, new Vector3(0.5f, 0.5f, 0.5f))
				.setEaseFunction(GoKitLiteEasing.Back.EaseIn)
				.getId();

			// fade out
			var cg = GetComponent<CanvasGroup>();
			cg.interactable = false;
			var fade = new FloatTweenProperty(cg, "alpha", 0);
			this.fadeTweenID = GoKitLite.instance.propertyTween(fade, this.tweenDuration)
				.setEaseFunction(GoKitLiteEasing.Linear.EaseNone).getId();
		}
	}
}
