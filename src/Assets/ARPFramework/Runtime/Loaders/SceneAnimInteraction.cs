using System.Linq;
using eldalio.Operations;
using UnityEngine;

namespace Zenvoro.Content.ARP
{
	/// <summary>
	/// The animations of a loaded model, played through its AnimSequenceBehaviour. The model's anim manifest
	/// (the model file's name with the extension ".anim") names frame ranges of the model's clip.
	/// </summary>
	public class SceneAnimInteraction : ISceneContentInteraction, ISceneContentInteraction_Anim
	{
		private AnimSequenceBehaviour sequence;

		public event AnimSequence_StartedAnimDelegate AnimationStartedEvent;
		public event AnimSequence_FinishedAnimDelegate AnimationFinishedEvent;

		public SceneAnimInteraction(AnimSequenceBehaviour sequence)
		{
			this.sequence = sequence;
			// The handlers are attached once, here. With no subscriber, the sequence's events are
			// dropped.
			sequence.AnimationStartedEvent += (seq, animName) =>
			{
				if (this.AnimationStartedEvent != null)
				{
					this.AnimationStartedEvent(seq, animName);
				}
			};
			sequence.AnimationFinishedEvent += (seq, animName) =>
			{
				if (this.AnimationFinishedEvent != null)
				{
					this.AnimationFinishedEvent(seq, animName);
				}
			};
		}

		public void PlayAnim(string name, bool playNow)
		{
			// Unknown names and a missing sequence are ignored without error.
			if (this.sequence != null && this.sequence.HasAnimOfName(name))
			{
				// Without playNow the anim waits until the others complete.
				this.sequence.PlayAnim(name, playNow ? QueueMode.PlayNow : QueueMode.CompleteOthers);
			}
		}

		public ISimpleOp GetUnloadOp()
		{
			return null;
		}

		/// <summary>
		/// Cuts the manifest's animations out of the model's clip (a still model gets a clip over the frames)
		/// and adds the AnimSequenceBehaviour that plays them.
		/// </summary>
		public static SceneAnimInteraction ForModel(GameObject model, string manifestText)
		{
			IAnimManifest manifest = AnimManifest.ManifestFromText(manifestText);
			IAnimInfo[] infos = manifest.AnimInfos.ToArray();
			// Returns null before touching the model, so a manifest without animations adds no
			// components.
			if (infos.Length == 0)
			{
				return null;
			}

			// Reuses the first Animation in the hierarchy; otherwise one is added to the model
			// root.
			Animation anim = model.GetComponentInChildren<Animation>() ?? model.AddComponent<Animation>();
			AnimationClip source = anim.clip;
			if (source == null)
			{
				source = new AnimationClip();
				source.name = model.name;
				source.legacy = true;
				// A curve on a path the model does not have gives the still clip its length and moves nothing.
				source.SetCurve("__still", typeof(Transform), "localPosition.x", AnimationCurve.Linear(0f, 0f, infos.Max(i => i.EndKeyFrame) / source.frameRate, 0f));
				anim.clip = source;
			}
			foreach (IAnimInfo info in infos)
			{
				// Each manifest anim becomes its own clip state, cut from the source between its
				// key frames.
				anim.AddClip(source, info.AnimName, info.StartKeyFrame, info.EndKeyFrame);
				anim[info.AnimName].wrapMode = info.WrapType;
			}
			foreach (IAnimEventData data in manifest.AnimEventInfos)
			{
				IAnimInfo info = infos.FirstOrDefault(i => i.AnimName == data.AnimName);
				AnimationState state = anim[data.AnimName];
				// Events for anims that the manifest's AnimInfos do not list are skipped.
				if (info == null || state == null)
				{
					continue;
				}
				AnimationEvent evt = new AnimationEvent();
				evt.functionName = data.FunctionName;
				// Time is relative to the cut clip's start: key frame 40 of an anim starting at
				// 30, at 30 fps, gives 0.333 s.
				evt.time = (data.KeyFrame - info.StartKeyFrame) / source.frameRate;
				evt.intParameter = data.IntParam;
				evt.floatParameter = data.FloatParam;
				evt.stringParameter = data.StringParam;
				state.clip.AddEvent(evt);
			}
			// Added next to the Animation, which may be on a child of the model.
			return new SceneAnimInteraction(anim.gameObject.AddComponent<AnimSequenceBehaviour>());
		}
	}
}
