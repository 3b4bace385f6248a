/*
 * Turns character script commands into scene state and then plays that state onto the canvas.
 * ApplyCommandToState edits two layers of a state: a permanent list of characters (parts,
 * location, animation, effect, flip) and an immediate list of speech entries and events for the
 * current step. ApplyState diffs the new permanent list against the last applied one to add,
 * update, reorder or remove canvas objects. It then runs each character's events as one chained
 * sequence and finally sets speech. Running events fill a wait list that keeps IsReady false until
 * their completion callbacks fire, and Force empties that list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace QuavoTo
{
    //キャラクター模様をパーツの集合体として進行させる
	public class CharacterModule : ModuleBase<CharacterModule>
	{
		//パーミネントとしての状態
		internal class PermanentState : SceneStateManager.StatePrototype
		{
			public string GetName() { return "characters"; }
			/// <summary>
			/// Characters are keyed by name; the list order is changed by to_front and is handed to
			/// CanvasManager.Reorder during the diff.
			/// </summary>
			public ObjectList<CharacterModule.CharacterState> characters = new ObjectList<CharacterModule.CharacterState>();
			/// <summary>
			/// Names whose enter command skips the save-data lookup for parts; null until
			/// ignore_permanent first adds a name.
			/// </summary>
			public List<string> ignorePermanent;
			/// <summary>
			/// Animations played once when a character newly enters or exits; when empty, no such
			/// event is queued.
			/// </summary>
			public string animationAppear;
			public string animationDisappear;
		}

		//このステートで進行したキャラクターの状態
		public class CharacterState
		{
			public Dictionary<string, string> parts = new Dictionary<string, string>();
			public Location location = new Location();
			public string animation;
			/// <summary>
			/// True maps to a SetAnim count of 0 (loop) in ApplyState, false to -1.
			/// </summary>
			public bool animationLoop;
			public string effect;
			public bool flip;
		}

		//1ステート内で処理されるイベントの状態
		internal class ImmediateState : SceneStateManager.StatePrototype
		{
			public string GetName() { return "characters"; }
			public class Speak
			{
				public string target;
				public string voice;
				public float weight;
			}
			public class Event
			{
				public string target;
				public virtual bool Looped() { return false; }
			}
			public class AnimationEvent : Event
			{
				public string animation;
				public int count; //1以上の数か、0：無限ループ
				/// <summary>
				/// Looped events never finish, so they block later position and animation commands
				/// and end a wait at once.
				/// </summary>
				public override bool Looped() { return count == 0; }
			}
			public class PositionEvent : Event
			{
				public Location location;
				public string animation;
				public float time;
			}
			public class DisappearEvent : Event
			{
			}
			public List<Speak> speak = new List<Speak>();
			public List<Event> events = new List<Event>();
			/// <summary>
			/// Yields each distinct target once, in order of first appearance, so ApplyState builds
			/// one event chain per character.
			/// </summary>
			public IEnumerable<string> GetEventTargets()
			{
				if (events.Any())
				{
					var unique = new HashSet<string>();
					foreach (var e in events)
					{
						if (unique.Add(e.target))
							yield return e.target;
					}
				}
			}
			public IEnumerable<Event> GetEvents(string targetName)
			{
				foreach (var e in events)
				{
					if (e.target == targetName)
						yield return e;
				}
			}
			/// <summary>
			/// Newest first, because ApplyState wraps each event around the one after it, which
			/// makes the first-added event run first.
			/// </summary>
			public IEnumerable<Event> GetEventsR(string targetName)
			{
				for (var i = events.Count - 1; i >= 0; i--)
				{
					if (events[i].target == targetName)
						yield return events[i];
				}
			}
			public bool HasLoopedEvent(string targetName)
			{
				foreach (var e in GetEvents(targetName))
				{
					if (e.Looped())
						return true;
				}
				return false;
			}
			public bool HasEventWithType(string targetName, Type t)
			{
				foreach (var e in GetEvents(targetName))
				{
					if (e.GetType() == t)
						return true;
				}
				return false;
			}
		}
		/// <summary>
		/// Names whose events are still running; IsReady is true only when this is empty.
		/// </summary>
		List<string> m_waitForCharacters = new List<string>();
		void AddToWait(string name)
		{
			// Null or empty names are ignored, and duplicates are never added, so a single Remove
			// clears a name.
			if (string.IsNullOrEmpty(name))
				return;
			if (!m_waitForCharacters.Contains(name))
				m_waitForCharacters.Add(name);
		}
		void RemoveFromWait(string name)
		{
			if (string.IsNullOrEmpty(name))
				return;
			m_waitForCharacters.Remove(name);
		}

        /// <summary>
        /// Returns true when the command is handled, and false for any other name or an unknown
        /// character subcommand.
        /// </summary>
        public override bool ApplyCommandToState (string name, List<string> args, SceneStateManager.State state_, CommandEngine engine)
		{
			if (name == "exit_characters")
			{
				//上にある全てのキャラを退場させる
				var permanent_ = state_.Permanent<PermanentState>();
				// Only the permanent list is cleared and no exit animations are queued, so the
				// diff's removal callback removes every object at once.
				permanent_.characters.Clear();
                return true;
            }
			else if (name == "characters_animations")
			{
				foreach (var kv in NamedArgs(args, 0, "appear", "disappear"))
				{
					if (kv.Key == "appear")
					{
						state_.Permanent<PermanentState>().animationAppear = kv.Value;
					}
					else if (kv.Key == "disappear")
					{
						state_.Permanent<PermanentState>().animationDisappear = kv.Value;
					}
				}
                return true;
            }
            else if (name == "character")
			{
				var p = state_.Permanent<PermanentState>();
				var s = state_.Immediate<ImmediateState>();

				// args[0] is the character name and args[1] the subcommand.
				var characterName = args[0];

				var c = p.characters.Get(characterName);

				switch (args[1])
				{
					case "enter":
						// Enter always starts from a fresh state, discarding previous parts,
						// effect and animation.
						c = new CharacterState();
						//キャラクターを登場させる
						foreach (var kv in NamedArgs(args, 2, "style", "expression", "x", "y", "scale"))
						{
							// The keys anim, flip and any location key are consumed first. Any
							// other key becomes a part, whose value comes from the save variable
							// "name.key" when it exists and the name is not ignored. Example: for
							// character a, expression=smile with saved a.expression=angry gives
							// the part expression=angry.
							if (kv.Key == "anim")
							{
								c.animation = kv.Value;
								c.animationLoop = true;
								continue;
							}
							else if (kv.Key == "flip")
							{
								c.flip = ParseBool(kv.Value, true);
								continue;
							}
							else if (c.location.ParseKey(kv.Key, kv.Value))
							{
								continue;
							}

							if (p.ignorePermanent == null || !p.ignorePermanent.Contains(characterName))
							{
								if (GameManager.IsInstantiated())
								{
									var saveData = GameManager.Instance.LoadedSaveData;
									string v;
									if (saveData != null && saveData.Data.StringVariables.TryGetValue(characterName + "." + kv.Key, out v))
									{
										c.parts[kv.Key] = v;
										continue;
									}
								}
							}

							c.parts[kv.Key] = kv.Value;
						}
						// True only when the name was not listed yet, so re-entering a visible
						// character skips the appear animation.
						var characterAppear = p.characters.GetIdx(characterName) < 0;
						p.characters.Set(characterName, c);

						s.speak.Add(new ImmediateState.Speak { target = characterName });
						// Time is left at 0, so ApplyState places the character instantly.
						s.events.Add(new ImmediateState.PositionEvent { target = characterName, location = c.location.Clone() });

						if (characterAppear && !string.IsNullOrEmpty(p.animationAppear))
						{
                            s.events.Add(new ImmediateState.AnimationEvent { target = characterName, animation = p.animationAppear, count = 1 });
						}

						break;

					case "exit":
						var characterDisappear = p.characters.GetIdx(characterName) >= 0;
						p.characters.Remove(characterName);

						if (characterDisappear && !string.IsNullOrEmpty(p.animationDisappear))
						{
							// Looped events for this character are dropped, since they never
							// complete and would stall the chain. The disappear animation and then
							// the removal are queued after the remaining events. Without a
							// disappear animation, the diff removes the object at once.
							s.events.RemoveAll(x => x.target == characterName && x.Looped());
							s.events.Add(new ImmediateState.AnimationEvent { target = characterName, animation = p.animationDisappear, count = 1 });
							s.events.Add(new ImmediateState.DisappearEvent { target = characterName });
						}

						break;

					case "change_parts":
						if (c != null)
						{
							foreach (var kv in NamedArgs(args, 2))
							{
								c.parts[kv.Key] = kv.Value;
							}
						}
						break;

					case "speak":
						// args[2] is an optional voice; args[3] is an optional weight that
						// defaults to 1.
						s.speak.Add(new ImmediateState.Speak { target = characterName, voice = args.Count > 2 ? args[2] : null, weight = ParseFloat(args.Count > 3 ? args[3] : null, 1f) });
						break;

					case "change_position":
						// Ignored while a looped event is queued for this character in the step.
						// Clearing the id makes the new location plain coordinates rather than
						// another object's position.
						if (c != null && !s.HasLoopedEvent(characterName))
						{
							float time_ = 0f;
							string animation_ = null;
							c.location.id = null;
							foreach (var kv in NamedArgs(args, 2, "x", "y", "scale"))
							{
								if (c.location.ParseKey(kv.Key, kv.Value))
								{
								}
								else if (kv.Key == "time")
								{
									// A time below 0.001 makes ApplyState apply the position
									// instantly.
									time_ = ParseFloat(kv.Value, 0f);
								}
								else if (kv.Key == "animation")
								{
									animation_ = kv.Value;
								}
							}

							if (!s.HasLoopedEvent(characterName))
							{
								s.events.Add(new ImmediateState.PositionEvent { target = characterName, time = time_, animation = animation_, location = c.location.Clone() });
							}
						}
						break;

					case "effect":
						if (c != null && args.Count > 2)
						{
							c.effect = args[2];
						}
						break;

					case "flip":
						if (c != null && args.Count > 2)
						{
							c.flip = ParseBool(args[2], true);
						}
						break;

					case "animation":
						if (c != null && args.Count > 2 && !s.HasLoopedEvent(characterName))
						{
							// count 0 or no count loops. Example: "wave count=2 after=idle" queues
							// wave twice, then looped idle, and leaves the permanent animation as
							// idle.
							c.animation = args[2];
							var count_ = 0;
							var after_idle_ = false;
							foreach (var kv in NamedArgs(args, 3))
							{
								if (kv.Key == "after" && kv.Value == "idle")
								{
									after_idle_ = true;
								}
								else if (kv.Key == "count")
								{
									count_ = ParseInt(kv.Value, 0);
								}
							}
							c.animationLoop = (count_ == 0);
							s.events.Add(new ImmediateState.AnimationEvent { target = characterName, animation = c.animation, count = count_ });
							// after=idle is honoured only for a finite count; a looped animation
							// never ends.
							if (after_idle_ && count_ > 0)
							{
								c.animation = "idle";
								s.events.Add(new ImmediateState.AnimationEvent { target = characterName, animation = c.animation, count = 0 });
							}
						}
						break;

					case "to_front":
						p.characters.Reorder(null, characterName);
						break;

					case "permanent_var":
						if (args.Count > 3)
						{
							// Uses the same "name.var" key that enter reads. Nothing is written
							// when no GameManager exists or no save is loaded.
							var key_ = characterName + "." + args[2];
							if (GameManager.IsInstantiated())
							{
								var saveData = GameManager.Instance.LoadedSaveData;
								if (saveData != null)
								{
									saveData.Data.StringVariables[key_] = args[3];
								}
							}
						}
						break;

					case "ignore_permanent":
						{
							string ignore_;
							// Adds the name to the ignore list or removes it from it; without an
							// ignore key, the list is left unchanged.
							if (NamedArgs(args, 2, "ignore").TryGetValue("ignore", out ignore_))
							{
								if (ParseBool(ignore_, true))
								{
									if (p.ignorePermanent == null)
									{
										p.ignorePermanent = new List<string>();
									}
									if (!p.ignorePermanent.Contains(characterName))
									{
										p.ignorePermanent.Add(characterName);
									}
								}
								else
								{
									if (p.ignorePermanent != null)
									{
										p.ignorePermanent.Remove(characterName);
									}
								}
							}
						}
						break;

					case "change_expression":
						if (c != null && args.Count > 2)
						{
							// Sets the part directly without consulting save data, just as
							// change_outfit does for style.
							c.parts["expression"] = args[2];
						}
                        break;

                    case "change_outfit":
						if (c != null && args.Count > 2)
						{
							c.parts["style"] = args[2];
						}
						break;

                    default:
                        return false;
                }
				return true;
			}
			return false;
        }

        public override void Force (bool playing)
		{
			// Drops all waits so IsReady is true at once; late completion callbacks only call
			// Remove on names that are gone, which changes nothing.
			m_waitForCharacters.Clear();
		}

		public override bool IsReady ()
		{
			return m_waitForCharacters.Count == 0;
		}

		public override void ApplyState (CommandEngine engine, SceneStateManager.State state_, SceneStateManager.State applied_)
		{
			var p = state_.Permanent<PermanentState>();
			var p_ = applied_.Permanent<PermanentState>();

			var s = state_.Immediate<ImmediateState>();

			// The callbacks handle, in order, an added character, a kept one (c new, a applied), a
			// reorder and a removed one. The kept-character callback writes each change back into
			// a, so the applied state tracks what the canvas shows.
			CompareListStates(p.characters, p_.characters,
				(name, c) =>
				{
					CanvasManager.AddObject(name, name);

					c.location.Apply(name);
					foreach (var t in c.parts)
					{
						CanvasManager.SetObjectVar(name, t.Key, t.Value);
					}
					if (!string.IsNullOrEmpty(c.effect))
					{
						CanvasManager.SetEffect(name, c.effect);
					}
					if (c.flip)
					{
						CanvasManager.SetFlip(name, true);
					}
					if (!string.IsNullOrEmpty(c.animation))
					{
						// Skipped when an animation event is queued, so the event chain controls
						// playback.
						if (!s.HasEventWithType(name, typeof(ImmediateState.AnimationEvent)))
						{
							CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : -1, 0, null);
						}
					}
				},
				(name, c, a) =>
				{
					// When a position event is queued, the event performs the move instead.
					if (!c.location.Compare(a.location, 0.001f))
					{
						if (!s.HasEventWithType(name, typeof(ImmediateState.PositionEvent)))
						{
							c.location.Apply(name);
						}
						a.location = c.location.Clone();
					}
					if (!string.Equals(c.effect, a.effect))
					{
						CanvasManager.SetEffect(name, c.effect);
						a.effect = c.effect;
					}
					if (c.flip != a.flip)
					{
						CanvasManager.SetFlip(name, c.flip);
						a.flip = c.flip;
					}
					if (!string.Equals(c.animation, a.animation) || c.animationLoop != a.animationLoop)
					{
						if (!s.HasEventWithType(name, typeof(ImmediateState.AnimationEvent)))
						{
							CanvasManager.SetAnim(name, c.animation, c.animationLoop ? 0 : -1, 0, null);
						}
						a.animation = c.animation;
						a.animationLoop = c.animationLoop;
					}
					foreach (var kv in c.parts)
					{
						string value;
						if (!a.parts.TryGetValue(kv.Key, out value) || !string.Equals(value, kv.Value))
						{
							CanvasManager.SetObjectVar(name, kv.Key, kv.Value);
							a.parts[kv.Key] = kv.Value;
						}
					}
					// Every key of c was just copied into a, so the counts differ only when a
					// holds keys that were removed; those are cleared with null.
					if (c.parts.Count != a.parts.Count)
					{
						// ToList is needed because a.parts is modified inside the loop.
						foreach (var k in a.parts.Keys.Except(c.parts.Keys).ToList())
						{
							CanvasManager.SetObjectVar(name, k, null);
							a.parts.Remove(k);
						}
					}
				},
				(back, front) =>
				{
					CanvasManager.Reorder(back, front);
				},
				(name) =>
				{
					// With a queued DisappearEvent, removal waits until the exit animation has
					// played.
					if (!s.HasEventWithType(name, typeof(ImmediateState.DisappearEvent)))
					{
						CanvasManager.RemoveObject(name);
					}
				}
			);

			//イベント
			foreach (var target_ in s.GetEventTargets())
			{
				// The chain is built backwards, with each closure capturing the previously built
				// one as next. Example: events [move, anim once] for a: anim is wrapped first with
				// no next, then move wraps it. Calling the result moves a, then plays the
				// animation, whose completion removes a from the wait list.
				Action ev = null;
				foreach (var e in s.GetEventsR(target_))
				{
					var next = ev;
					ev = () =>
					{
						// Last link: a looped event never completes, so the wait ends now; a
						// finite one gets a completion that ends the wait.
						if (next == null)
						{
							if (e.Looped())
							{
								RemoveFromWait(e.target);
							}
							else
							{
								next = () => { RemoveFromWait(e.target); };
							}
						}

						if (e.GetType() == typeof(ImmediateState.AnimationEvent))
						{
							var ane = (ImmediateState.AnimationEvent)e;
							// Looped animations (count 0) are not waited on.
							if (ane.count > 0)
								AddToWait(ane.target);
							CanvasManager.SetAnim(ane.target, ane.animation, ane.count, 0, next);
						}
						else if (e.GetType() == typeof(ImmediateState.PositionEvent))
						{
							var pe = (ImmediateState.PositionEvent)e;
							// The position is applied at once and the chain continues
							// synchronously without waiting.
							if (pe.time < 0.001f)
							{
								pe.location.Apply(pe.target);
								if (next != null)
									next();
							}
							else
							{
								var location = pe.location;
								// A location id names another canvas object, whose current
								// position and scale become the target.
								if (!string.IsNullOrEmpty(location.id))
								{
									var item = CanvasManager.GetObjectPosScale(location.id);
									location = new Location { x = item.Pos.x, y = item.Pos.y, scale = item.Scale };
								}

								if (!string.IsNullOrEmpty(pe.animation))
								{
									CanvasManager.SetAnim(pe.target, pe.animation, 0, 0, null);
									// The animation loops during the move, and idle is set before
									// the chain continues.
									var finish = next;
									next = () =>
									{
										CanvasManager.SetAnim(pe.target, "idle", 0, 0, null);
										finish();
									};
								}

								AddToWait(pe.target);
								CanvasManager.SetPos(pe.target, location.GetPos(), location.scale, pe.time, next);
							}
						} 
						else if (e.GetType() == typeof(ImmediateState.DisappearEvent))
						{
							// Removes the object and ends the wait without calling next, so this
							// event ends its chain, as exit queues it last.
							CanvasManager.RemoveObject(e.target);
							RemoveFromWait(e.target);
						}
					};
				}

				if (ev != null)
					ev();
			}

			//発話
			foreach (var s_ in s.speak)
			{
				// Speech is set after all events have started.
				CanvasManager.SetSpeak(s_.target, s_.voice, s_.weight);
			}
		}

		public override void StateFromJSON (string json, SceneStateManager.State state)
		{
			// The same JSON fills both the permanent and the immediate layer.
			state.permanent.FromJson<PermanentState>(json);
			state.immediate.FromJson<ImmediateState>(json);
		}
	}
}
