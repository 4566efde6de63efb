/*
 * Tracks one per-level challenge: a type, a target Count and up to two item names. It counts the
 * game messages passed to ProcessMessage until the challenge completes or fails. Setting
 * RemainingCount, Completed or Failed runs the On* hooks, which award score, record the challenge
 * id in each player's save and send a ChallengeUpdate message with localised text from the
 * Get*Title methods. Reset, Init and CheckAlreadyCompleted write the fields directly, so they fire
 * no hooks. Reset loads the counter from Count, and the other two mark the challenge complete when
 * the current stage's save already lists its id.
 */
using CalteRia;
using CalteRia.Game.Data;
using CalteRia.GameObject;
using CalteRia.Messaging;
using CalteRia.Save;
using CalteRia.Scene;
using CalteRia.System;
using CalteRia.System.Attributes;
using CalteRia.System.Localisation;
using Paris.Game.Data;
using Paris.Game.Damage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Xml.Serialization;
using CalteRia.Menu.Control;
using System.ComponentModel.Design;

namespace Paris.Game.Actor
{
	/// <summary>
	/// Carried by CharacterDead, sent for an enemy's fatal hit. Both fields must be set, or the
	/// challenge ignores the message.
	/// </summary>
	public class ChallengeAttackMessageExtraInfo : MessageExtraInfo
	{
		public GameObject2d Victim;
		public global::Paris.Game.System.AttackStats Attack;

		public ChallengeAttackMessageExtraInfo(GameObject2d victim, global::Paris.Game.System.AttackStats attack)
		{
			Victim = victim;
			Attack = attack;
		}
	}

	/// <summary>
	/// Payload of the ChallengeUpdate message sent by the On* hooks: ChallengeTitle carries a
	/// localisation id, while ChallengeText is already formatted text from one of the Get*Title
	/// methods.
	/// </summary>
	public class ChallengeUpdateMessageExtraInfo : MessageExtraInfo
	{
		public bool IsCompleted;
		public bool IsFailed;
		public string ChallengeTitle;
		public string ChallengeText;

		public ChallengeUpdateMessageExtraInfo(bool isCompleted, bool isFailed, string challengeTitle, string challengeText)
		{
			IsCompleted = isCompleted;
			IsFailed = isFailed;
			ChallengeTitle = challengeTitle;
			ChallengeText = challengeText;
		}
	}

	[ParisSerializable()]
	public class ChallengeInfo
	{
        /// <summary>
        /// Invalid is the default Type; neither it nor Count is matched by any branch of
        /// ProcessMessage, and the title methods have no case of their own for them.
        /// </summary>
        public enum ChallengeType
        {
            DefeatEnemies,
            DefeatEnemiesUsingAttack,
            PerformActions,
            LevelUnharmed,
            LevelNoSpecial,
            LevelNoFallingInPit,
            TossEnemiesInPit,
            PlayerGrabbed,
            HurtFrom,
            TossBreak,
            Count,
            Invalid
        };

        #region Localisation
        private static readonly string LOCID_CHALLENGE_UPDATE_TITLE = "mnuChallengeUpdateTitle";
        private static readonly string LOCID_CHALLENGE_COMPLETED_TITLE = "mnuChallengeCompletedTitle";
        private static readonly string LOCID_CHALLENGE_FAILED_TITLE = "mnuChallengeFailedTitle";
        /// <summary>
        /// The {0} in the per-type ids is filled with the enum name of Type, e.g. DefeatEnemies
        /// gives mnuChallengeDefeatEnemiesTitle; the enemy and action name ids take an item name
        /// instead.
        /// </summary>
        private static readonly string LOCID_CHALLENGE_TITLE = "mnuChallenge{0}Title";
        private static readonly string LOCID_CHALLENGE_UPDATE = "mnuChallenge{0}Update";
        private static readonly string LOCID_CHALLENGE_COMPLETION = "mnuChallenge{0}Completed";
        private static readonly string LOCID_CHALLENGE_FAIL = "mnuChallenge{0}Fail";
        private static readonly string LOCID_ENEMY_NAME = "mnuChallengeEnemies{0}Name";
        private static readonly string LOCID_ACTION_NAME = "mnuChallenge{0}Name";
        #endregion // Localisation

        /// <summary>
        /// Being false, OnChallengeUpdated sends nothing, so progress changes are silent and only
        /// completion and failure are announced.
        /// </summary>
        private static readonly bool SHOW_UPDATE = false;

        public ChallengeInfo.ChallengeType Type { get; set; } = ChallengeType.Invalid;
		/// <summary>
		/// Number of events needed; Reset copies it into the remaining counter. For PlayerGrabbed
		/// and HurtFrom it is instead the number of events that causes failure.
		/// </summary>
		public int Count { get; set; } = 0;
		/// <summary>
		/// The item names are matched against settings groups, e.g. for DefeatEnemies Name1 is
		/// paired with the victim's type name and Name2 with the attack name.
		/// </summary>
		public string ChallengeItemName1 { get; set; } = "";
		public string ChallengeItemName2 { get; set; } = "";

        protected bool _shouldUpdate = false;
        private int _remainingCount = 0;
		protected bool _completed = false;
		protected bool _failed = false;

		/// <summary>
		/// Ids of victims already counted for DefeatEnemies, so a second CharacterDead for the same
		/// character does not count twice; Reset clears it.
		/// </summary>
		private List<Guid> enemiesDefeated = new List<Guid>();
		
		/// <summary>
		/// Identity stored in each save's ChallengesCompleted list for the stage; a new Guid unless
		/// the public setter replaces it with a loaded value.
		/// </summary>
		private Guid _id = GuidHelper.NewGuid();

        public ChallengeInfo()
		{ }

		[GameObjectAttributes(GameObjectAttributes.PropertyScope.Instance, GameObjectAttributes.CopyPastePolicies.Excluded)]
		[Category("Instance")]
		[Description("Unique Id of this instance, DO NOT MODIFY")]
		[ReadOnly(true)]
		public Guid Id
		{
			get { return _id; }
			set { _id = value; }
		}

		/// <summary>
		/// Setting true runs OnChallengeCompleted each time, even if the flag was already true;
		/// setting false only clears the flag.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public bool Completed
		{
			get { return _completed; }
			protected set
			{
				_completed = value;
				if (value)
				{
					OnChallengeCompleted();
				}
			}
		}

		/// <summary>
		/// Setting true runs OnChallengeFailed; setting false just clears the flag without a
		/// message.
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		public bool Failed
		{
			get { return _failed; }
			protected set
			{
				_failed = value;
				if (value)
				{
					OnChallengeFailed();
				}
			}
		}

		/// <summary>
		/// A positive value fires OnChallengeUpdated. Zero or below completes the challenge only
		/// when Count &gt; 0 and the type is not PlayerGrabbed or HurtFrom, whose zero means
		/// failure and is handled by the caller. E.g. Count 3: decrements give 2 and 1 (updates),
		/// then 0 (Completed).
		/// </summary>
		[Browsable(false)]
		[XmlIgnore]
		protected int RemainingCount
		{
			get { return _remainingCount; }
			set 
			{ 
				_remainingCount = value;
				if (value > 0)
				{
					OnChallengeUpdated();
				}
				else if (Count > 0  && (Type != ChallengeType.PlayerGrabbed) && (Type != ChallengeType.HurtFrom))
				{
					Completed = true;
				}
			}
		}

        /// <summary>
        /// Events counted so far, e.g. Count 5 with 2 remaining gives 3; for PlayerGrabbed and
        /// HurtFrom this is the number of hits taken.
        /// </summary>
        [Browsable(false)]
        [XmlIgnore]
        public int ProgressCount
        {
			get { return (Count - _remainingCount); }
        }

		/// <summary>
		/// Checks one game message against the configured Type; branches change state through the
		/// RemainingCount, Completed and Failed setters, so hooks fire as a side effect.
		/// </summary>
		public void ProcessMessage(ParisObject sender, int messageType, MessageExtraInfo param)
		{
			// Once completed or failed, only the Cheat message still passes. Outside Story mode
			// every message is ignored, because || binds looser than &&.
			if ((_completed || _failed) && (messageType != (int)CalteRia.Messaging.MessageType.Cheat) || !GameInfo.Singleton.GameMode.Equals(GameMode.Story)) return;

			switch (messageType)
			{
                case (int)CalteRia.Messaging.MessageType.Cheat:
                    if (param is CheatMessageExtraInfo cheatInfo)
                    {
                        switch (cheatInfo.ID)
                        {
                            // The Completed setter awards score and writes saves; Failed is then
                            // cleared through its setter, which sends no message for false.
                            case (int)CheatType.CHEAT_CHALLENGE_COMPLETE:
                                {
                                    Completed = true;
                                    Failed = false;
                                    break;
                                }
                            // Removes this id from every player's save for the current stage and
                            // requests a save, then marks the challenge failed, so the fail hook
                            // sends a ChallengeUpdate.
                            case (int)CheatType.CHEAT_CHALLENGE_RESET:
                                {
                                    var players = Scene2d.Active.Players.Values;
                                    foreach (Player data in players)
                                    {
                                        var localPlayer = data as Player;
                                        var save = localPlayer.CurrentSave;
										if (save != null && GameInfo.Singleton.CurrentStageData != null)
                                        {
                                            var levelInfo = save.GetOrCreateLevelInfo(GameInfo.Singleton.CurrentStageData.Name);

                                            if (levelInfo.ChallengesCompleted.Contains(_id))
                                            {
                                                levelInfo.ChallengesCompleted.Remove(_id);
                                            }
											save.SaveDisabled = false;
                                            save.RequestSave = true;
                                        }
                                    }
                                    Completed = false;
                                    Failed = true;
                                    break;
                                }
                        }
                    }

                    break;
                // A PlayerFellInPit message fails a LevelNoFallingInPit challenge at once.
                case (int)global::Paris.GameMessageType.PlayerFellInPit:
					if (Type == ChallengeType.LevelNoFallingInPit)
					{
						Failed = true;
					}
					break;

				// Counts down the grabs allowed. The setter does not complete at zero for this
				// type, so failure is set here. E.g. Count 2: the first grab leaves 1, and the
				// second leaves 0 and fails.
				case (int)global::Paris.GameMessageType.PlayerGrabbed:
					if (Type == ChallengeType.PlayerGrabbed)
                    {
						--RemainingCount;
						if (RemainingCount <= 0)
						{
							Failed = true;
						}
					}
					break;

                // Each toss counts one; completion comes from the RemainingCount setter when the
                // count reaches zero.
                case (int)global::Paris.GameMessageType.TossedInPit:
                    if (Type == ChallengeType.TossEnemiesInPit)
					{
						--RemainingCount;
					}
					break;

				// The payload is hard-cast, so it must be an AttackResultExtraInfo. A hit counts
				// as harm if it took HP or dealt either freeze damage type, so a freeze with no HP
				// loss still counts.
				case (int)global::Paris.GameMessageType.PlayerHurt:
					var hurtAttackInfo = ((AttackResultExtraInfo)param);
					var hurtVictimCharacter = hurtAttackInfo.Result.Victim as Character;
					var hurtDamageInfo = hurtAttackInfo.Result == null ? null : hurtAttackInfo.Result.DamageInfo as DamageInfoEx;
					var hurtVictimHurt = (hurtAttackInfo.HPLoss > 0) ||
										   (hurtDamageInfo != null && 
											 (hurtDamageInfo.DamageType == DamageType.Freeze || 
											  hurtDamageInfo.DamageType == DamageType.ParadoxCrystalFreeze));

					// LevelUnharmed fails on the first harmful hit whose victim is a Player.
					if ((Type == ChallengeType.LevelUnharmed && hurtVictimCharacter != null && hurtVictimCharacter is Player) && hurtVictimHurt)
					{
						Failed = true;
					}
					else if ((Type == ChallengeType.HurtFrom && hurtVictimCharacter != null && hurtVictimCharacter is Player) && hurtVictimHurt)
					{
						var hurtAttack = (param as AttackResultExtraInfo)?.Result?.DamageInfo as DamageInfoEx;
						var hurtAttackName = hurtAttack?.Attack?.Name;
						if (hurtAttackName != null && hurtAttackName != "")
						{
							var full_type = ChallengeItemName1 + ";" + hurtAttackName;
							if (GameSettings.Singleton.ChallengeHurtFromType.Contains(full_type))
							{
								--RemainingCount;
								if (RemainingCount <= 0)
								{
									Failed = true;
								}
							}
						}
					}
					// Perform action check
					else if (Type == ChallengeType.PerformActions)
					{
						var performAttack = (param as AttackResultExtraInfo)?.Result?.DamageInfo as DamageInfoEx;
						var attackName = performAttack?.Attack?.Name;
						if (attackName != null && attackName != "" && GameSettings.Singleton.DefeatChallengeAttacksGroups.Contains(new StringPair(ChallengeItemName1, attackName)))
						{
							--RemainingCount;
						}
					}
					break;

				case (int)global::Paris.GameMessageType.CharacterThrown:
					// The hard cast means every CharacterThrown payload must be a
					// CharacterThrownExtraInfo, even when Type is not PerformActions.
					var thrownExtraInfo = (global::Paris.Game.CharacterThrownExtraInfo)param;
					// Perform throw check
					if (Type == ChallengeType.PerformActions)
					{
						var attackName = thrownExtraInfo.Attack?.Name;
						if (attackName != null && attackName != "" && GameSettings.Singleton.DefeatChallengeAttacksGroups.Contains(new StringPair(ChallengeItemName1, attackName)))
						{
							--RemainingCount;
						}
					}
					break;

                case (int)global::Paris.GameMessageType.TossBreak:
                    // Only a Breakable sender counts. Its name is cut at the first underscore
                    // before comparing, e.g. "Crate_03" matches Name1 "Crate"; a name without an
                    // underscore is compared whole.
                    if (Type == ChallengeType.TossBreak && sender is Breakable breakable)
					{
						var name = breakable.Name;
						var idx = name.IndexOf("_");
						if (idx >= 0)
							name = name.Substring(0, idx);

						if (name == ChallengeItemName1)
						{
							--RemainingCount;
						}
					}
                    break;

                case (int)global::Paris.GameMessageType.CharacterDead:
					// The payload is hard-cast. A missing victim or attack ends the method without
					// counting.
					ChallengeAttackMessageExtraInfo attackExtraInfo = (ChallengeAttackMessageExtraInfo)param;
					var victim = attackExtraInfo.Victim as Character;
					var attack = attackExtraInfo.Attack;
					if (victim == null || attack == null) return;
					// DefeatEnemies needs the victim's runtime type name in Name1's enemy group
					// and the attack name in Name2's attack group; each victim Id counts only
					// once.
					if (Type == ChallengeType.DefeatEnemies && victim != null)
					{
						if (GameSettings.Singleton.DefeatChallengeEnemiesGroups.Contains(new StringPair(ChallengeItemName1, victim.GetType().Name)))
						{
							if (GameSettings.Singleton.DefeatChallengeAttacksGroups.Contains(new StringPair(ChallengeItemName2, attack.Name)))
							{
								if (!enemiesDefeated.Contains(victim.Id))
								{
									enemiesDefeated.Add(victim.Id);
									--RemainingCount;
								}
							}
						}
					}
					else if (Type == ChallengeType.DefeatEnemiesUsingAttack)
					{
						// DefeatEnemiesUsingAttack ignores the victim's type and has no per-victim
						// check. It matches "Name2;attackName" against ChallengeHurtFromType, the
						// same list HurtFrom uses.
						var full_type2 = ChallengeItemName2 + ";" + attack.Name;
						if (GameSettings.Singleton.ChallengeHurtFromType.Contains(full_type2))
						{
							--RemainingCount;
						}
					}
					break;

				case (int)global::Paris.Game.GameNetworkMessageType.LevelCompleted:
					// Level-long challenges and the two fail-on-zero counters complete only here,
					// when the level is completed without a failure.
					if (!Failed)
					{
						var type = Type;
						switch (type)
						{
							case ChallengeType.LevelUnharmed:
							case ChallengeType.LevelNoSpecial:
							case ChallengeType.LevelNoFallingInPit:
							case ChallengeType.PlayerGrabbed:
							case ChallengeType.HurtFrom:
								Completed = true;
								break;
							default:
								break;
						}
					}
					break;
				case (int)global::Paris.GameMessageType.PlayerAction:
					// The hard cast requires a PlayerActionMessageExtraInfo. LevelNoSpecial fails
					// on the action named SpecialAttack, and PerformActions counts actions whose
					// name equals Name1 exactly.
					var actionExraInfo = (PlayerActionMessageExtraInfo)param;

					if (Type == ChallengeType.LevelNoSpecial)
					{
						//the player used the special attack
						if (actionExraInfo.ActionName == "SpecialAttack")
						{
							Failed = true;
						}
					}

					// Perform action check
					if (Type == ChallengeType.PerformActions)
					{
						if (actionExraInfo.ActionName == ChallengeItemName1)
						{
							-- RemainingCount;
						}
					}
					break;

				default: break;
			}
		}

		/// <summary>
		/// Restores completion from the local host player's save for the current stage, so no score
		/// or message is produced. Unlike CheckAlreadyCompleted, it neither creates level info nor
		/// zeroes the counter, and it always clears failure.
		/// </summary>
		public void Init()
		{
			var save = PlayerManager.Singleton.LocalHostPlayer?.Save as SaveGame;
			if (save != null && GameInfo.Singleton.CurrentStageData != null)
			{
				var levelInfo = save.GetLevelInfo(GameInfo.Singleton.CurrentStageData.Name);
				if (levelInfo != null)
				{
					if (levelInfo.ChallengesCompleted.Contains(_id))
					{
						_completed = true;
					}
				}
			}
			_failed = false;
		}

		public void Uninit()
		{
		}

		/// <summary>
		/// Starts a fresh attempt without firing hooks: the counter starts at Count and the
		/// defeated-victim list is emptied.
		/// </summary>
		public void Reset()
		{
			enemiesDefeated.Clear();
			_completed = false;
			_remainingCount = Count;
			_failed = false;
		}

		/// <summary>
		/// Uses the given save and creates the stage's level entry if it is absent;
		/// CurrentStageData is dereferenced unchecked, so it must be set. Zeroing the counter makes
		/// ProgressCount equal Count.
		/// </summary>
		public void CheckAlreadyCompleted(SaveGame save)
		{
			var levelInfo = save.GetOrCreateLevelInfo(GameInfo.Singleton.CurrentStageData.Name);
			if (levelInfo.ChallengesCompleted.Contains(_id))
			{
				_completed = true;
				_remainingCount = 0;
			}
		}

		/// <summary>
		/// Builds the challenge description from the type's title id, returning a fixed fallback if
		/// that id is empty. {0} is Count, followed by the enemy and action names for defeat types
		/// and by one name for HurtFrom, TossBreak and PerformActions; level-long types take no
		/// arguments, and unmatched types get an empty string.
		/// </summary>
		public string GetChallengeTitle()
		{
			var locid_title = new LocID(string.Format(LOCID_CHALLENGE_TITLE, Enum.GetName(typeof(ChallengeType), Type)));
			if (locid_title.IsEmpty) { return "INVALID CHALLENGE TITLE"; }
			switch(Type)
			{
				case ChallengeType.DefeatEnemies:
				case ChallengeType.DefeatEnemiesUsingAttack:
                    var locid_enemyname = new LocID(string.Format(LOCID_ENEMY_NAME, ChallengeItemName1));
                    var locid_actionname = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName2));
                    return string.Format(locid_title.GetString(), Count, locid_enemyname.GetString(), locid_actionname.GetString());
				case ChallengeType.HurtFrom:
				case ChallengeType.TossBreak:
					var locid_name1 = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName1));
					return string.Format(locid_title.GetString(), Count, locid_name1.GetString());
				case ChallengeType.PlayerGrabbed:
				case ChallengeType.TossEnemiesInPit:
					return string.Format(locid_title.GetString(), Count);
				case ChallengeType.PerformActions:
					var locid_reqActionname = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName1));
					return string.Format(locid_title.GetString(), Count, locid_reqActionname.GetString());
				case ChallengeType.LevelUnharmed:
				case ChallengeType.LevelNoSpecial:
				case ChallengeType.LevelNoFallingInPit:
					return locid_title.GetString();
				default:
					return "";
            }
		}

		/// <summary>
		/// Progress text: the defeat types, TossEnemiesInPit and PerformActions get the count done
		/// then Count, e.g. 2 and 5 when Count is 5 with 3 remaining; PlayerGrabbed shows the grabs
		/// still allowed.
		/// </summary>
		public string GetChallengeUpdateTitle()
		{
			var locid_title = new LocID(string.Format(LOCID_CHALLENGE_UPDATE, Enum.GetName(typeof(ChallengeType), Type)));
			if (locid_title.IsEmpty) { return "INVALID CHALLENGE TITLE"; }
			switch (Type)
			{
				case ChallengeType.DefeatEnemies:
				case ChallengeType.DefeatEnemiesUsingAttack:
					var locid_enemyname = new LocID(string.Format(LOCID_ENEMY_NAME, ChallengeItemName1));
					var locid_actionname = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName2));
					return string.Format(locid_title.GetString(), Count - RemainingCount, Count, locid_enemyname.GetString(), locid_actionname.GetString());
				case ChallengeType.HurtFrom:
				case ChallengeType.TossBreak:
					var locid_name1 = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName1));
					return string.Format(locid_title.GetString(), Count, locid_name1.GetString());
				case ChallengeType.PlayerGrabbed:
					return string.Format(locid_title.GetString(), RemainingCount);
				case ChallengeType.TossEnemiesInPit:
					return string.Format(locid_title.GetString(), Count - RemainingCount, Count);
				case ChallengeType.PerformActions:
					var locid_reqActionname = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName1));
					return string.Format(locid_title.GetString(), Count - RemainingCount, Count, locid_reqActionname.GetString());
				case ChallengeType.LevelUnharmed:
				case ChallengeType.LevelNoSpecial:
				case ChallengeType.LevelNoFallingInPit:
					return locid_title.GetString();
				default:
					return "";
			}
		}

		/// <summary>
		/// Same argument layout as GetChallengeTitle, but unmatched types return the bare localised
		/// text instead of an empty string.
		/// </summary>
		public string GetChallengeCompleteTitle()
		{
			var locid_title = new LocID(string.Format(LOCID_CHALLENGE_COMPLETION, Enum.GetName(typeof(ChallengeType), Type)));
			if (locid_title.IsEmpty) { return "INVALID CHALLENGE TITLE"; }
			switch (Type)
			{
				case ChallengeType.DefeatEnemies:
				case ChallengeType.DefeatEnemiesUsingAttack:
					var locid_enemyname = new LocID(string.Format(LOCID_ENEMY_NAME, ChallengeItemName1));
					var locid_actionname = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName2));
					return string.Format(locid_title.GetString(), Count, locid_enemyname.GetString(), locid_actionname.GetString());
				case ChallengeType.TossEnemiesInPit:
					return string.Format(locid_title.GetString(), Count);
				case ChallengeType.PerformActions:
					var locid_reqActionname = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName1));
					return string.Format(locid_title.GetString(), Count, locid_reqActionname.GetString());
				case ChallengeType.PlayerGrabbed:
					return string.Format(locid_title.GetString(), Count);
				case ChallengeType.HurtFrom:
				case ChallengeType.TossBreak:
					var locid_name1 = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName1));
					return string.Format(locid_title.GetString(), Count, locid_name1.GetString());
				case ChallengeType.LevelUnharmed:
				case ChallengeType.LevelNoSpecial:
				case ChallengeType.LevelNoFallingInPit:
					return locid_title.GetString();
				default:
					return locid_title.GetString();
			}
		}

		/// <summary>
		/// Only types that can fail in play have text: HurtFrom, PlayerGrabbed and the level-long
		/// ones. Others fail only through the reset cheat and get an empty string.
		/// </summary>
		public string GetChallengeFailTitle()
		{
			var locid_title = new LocID(string.Format(LOCID_CHALLENGE_FAIL, Enum.GetName(typeof(ChallengeType), Type)));
			if (locid_title.IsEmpty) { return "INVALID CHALLENGE TITLE"; }
			switch (Type)
			{
				case ChallengeType.HurtFrom:
					var locid_name1 = new LocID(string.Format(LOCID_ACTION_NAME, ChallengeItemName1));
					return string.Format(locid_title.GetString(), Count, locid_name1.GetString());
				case ChallengeType.PlayerGrabbed:
					return string.Format(locid_title.GetString(), Count);
				case ChallengeType.LevelUnharmed:
				case ChallengeType.LevelNoSpecial:
				case ChallengeType.LevelNoFallingInPit:
					return locid_title.GetString();
				default:
					return "";
			}
		}

		protected virtual void OnChallengeUpdated()
		{
			if (!GameInfo.Singleton.GameMode.Equals(GameMode.Story)) return;

			if (SHOW_UPDATE)
			{
				var challengeExtraInfo = new ChallengeUpdateMessageExtraInfo(false, false, LOCID_CHALLENGE_UPDATE_TITLE, GetChallengeUpdateTitle());
				MessageSystem.Singleton.SendMessage(null, (int)global::Paris.GameMessageType.ChallengeUpdate, challengeExtraInfo);
			}
		}

		/// <summary>
		/// Returns before any score or save when the scene is not ready or the mode is not Story,
		/// so a completion set then is flagged but not recorded. Otherwise every player in the
		/// scene gains ChallengeCompleteScoreReward, and the id is added once to each player's
		/// save.
		/// </summary>
		protected virtual void OnChallengeCompleted()
		{
			if (!Scene2d.Active.Ready || !GameInfo.Singleton.GameMode.Equals(GameMode.Story)) return;

			var players = Scene2d.Active.Players.Values;
			foreach (Player data in players)
			{
				var localPlayer = data as Player;
				localPlayer.IncrementScore(GameSettings.Singleton.ChallengeCompleteScoreReward);

				var save = localPlayer.CurrentSave;
				if (save != null && GameInfo.Singleton.CurrentStageData != null)
					{
					var levelInfo = save.GetOrCreateLevelInfo(GameInfo.Singleton.CurrentStageData.Name);

					if (!levelInfo.ChallengesCompleted.Contains(_id))
					{
						levelInfo.ChallengesCompleted.Add(_id);
					}
					save.SaveDisabled = false;
					save.RequestSave = true;
				}
			}


			var challengeExtraInfo = new ChallengeUpdateMessageExtraInfo(true, false, LOCID_CHALLENGE_COMPLETED_TITLE, GetChallengeCompleteTitle());
			MessageSystem.Singleton.SendMessage(null, (int)global::Paris.GameMessageType.ChallengeUpdate, challengeExtraInfo);
		}

		/// <summary>
		/// Sends only the failure notice; unlike completion, nothing is written to saves.
		/// </summary>
		protected virtual void OnChallengeFailed()
		{
			if (!GameInfo.Singleton.GameMode.Equals(GameMode.Story)) return;

			var challengeExtraInfo = new ChallengeUpdateMessageExtraInfo(false, true, LOCID_CHALLENGE_FAILED_TITLE, GetChallengeFailTitle());
			MessageSystem.Singleton.SendMessage(null, (int)global::Paris.GameMessageType.ChallengeUpdate, challengeExtraInfo);
		}

		public override string ToString()
		{
			return GetChallengeTitle();
		}
	}
}
