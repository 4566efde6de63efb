/*
 * Represents a side-mission stop on the world map whose settings (required cameo NPCs, required
 * collectible type, reward points) are set per instance in the editor. It builds its localisation
 * keys and overview animation names from a group name taken from those NPCs. It reads the host
 * player's save to decide whether it can be unlocked, whether it is completed, and whether to show
 * an extra icon. That icon appears once every collectible of the required type in the levels has
 * been picked up but the mission is not yet completed. The reveal, unlocked and completed setups
 * each switch the main animation and the four marker animations, and interacting saves the
 * waypoint and broadcasts a request to open the side-mission menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Context;
using CalteRia.Graphics.Animations;
using CalteRia.System;
using CalteRia.System.Attributes;
using CalteRia.System.Localisation;
using Paris.Game.Actor;
using Paris.Game.Data;
using Paris.Game.HUD;
using Paris.Game.System;

namespace Paris.Game.Menu
{
    [DirectInstance]
    public class WorldMapSideMissionWaypoint : WorldMapWaypoint
    {
    #region Fields
        /// <summary>
        /// Each key takes the NPC name from NPCName in place of {0}, so an NPC list of Kala and Zak
        /// gives "mnuNPCNeutrinoKidSideMissionTitle".
        /// </summary>
        const string LOCID_SIDEMISSION_TITLE = "mnuNPC{0}SideMissionTitle";
        const string LOCID_SIDEMISSION_DESC =  "mnuNPC{0}SideMissionDesc";
        const string LOCID_SIDEMISSION_DESCCOMPLETED = "mnuNPC{0}SideMissionCompletedDesc";

        /// <summary>
        /// This path has no {0}, so OverviewAnimationPath returns it unchanged, while the name
        /// format below becomes just NPCName.
        /// </summary>
        const string ANIM_OVERVIEW_PATH = "2d\\Animations\\Menu\\SideMission\\Icons\\Icons";
        const string ANIM_OVERVIEW_NAME = "{0}";
        const string ANIM_CHARACTER_NAME = "Idle";
        const string ANIM_CHARACTER_REVEAL_NAME = "Idle";

        /// <summary>
        /// Filled with the collectible enum name rather than the NPC name.
        /// </summary>
        const string LOCID_COLLECTIBLE_NAME =  "mnuNPC{0}NamePlural";
        const string LOCID_OVERVIEW_TITLE = "mnuNPC{0}SideMissionTitle";
        const string LOCID_OVERVIEW_DESCRIPTION = "mnuNPC{0}SideMissionOverview";
        const string LOCID_REVEAL_DESCRIPTION = "mnuNPC{0}SideMissionRevealDesc";
        const string LOCID_REVEAL_DESCRIPTION_REDEEMABLE = "mnuNPC{0}SideMissionReadyDesc";

        #endregion

        /// <summary>
        /// The cameo NPC types that must all be owned or waiting to reveal before CanBeUnlocked
        /// returns true; its first entry also picks the group name when there are several.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Instance )]
        [Category("Instance - Side Mission panel")]
        [Description("")]
        public List<CameoPickup.CameoType> NPCTypeNeeded    { get; set; } = new List<CameoPickup.CameoType>();

        /// <summary>
        /// The pickup type counted by RefreshIcon and used to build CollectibleNameLoc.
        /// </summary>
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Instance )]
        [Category("Instance - Side Mission panel")]
        [Description("")]
        public SideMissionCollectible.SideMissionCollectibleType CollectiblesTypeNeeded { get; set; } = SideMissionCollectible.SideMissionCollectibleType.Invalid;

        [AnimationPath]
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Instance )]
        [Category("Instance - Side Mission panel")]
        [Description("")]
        public string RevealAnimationPath { get; set; } = "";

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Instance )]
        [Category("Instance - Side Mission panel")]
        [Description("")]
        public int RewardPoints { get; set; }

        /// <summary>
        /// Backing data for the completed-but-unclaimed icon, a separate animated object drawn on
        /// top of the waypoint at its position plus an offset.
        /// </summary>
        string _iconCompleteButNotClaimedAnimationSet;
        AnimatedObject2d _iconCompleteButNotClaimed;

        [AnimationPath]
        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Instance )]
        [Category("Markers")]
        [Description("")]
        public string IconCompleteButNotClaimedAnimationSet
        {
            get => _iconCompleteButNotClaimedAnimationSet;
            set
            {
                _iconCompleteButNotClaimedAnimationSet = value;

                // An empty path drops the icon, so every later use goes through null-conditional
                // calls.
                if( string.IsNullOrEmpty( _iconCompleteButNotClaimedAnimationSet ) )
                {
                    _iconCompleteButNotClaimed = null;
                }
                else
                {
                    // An existing icon is reused and only gets a new path, and Init runs again so
                    // the new set is loaded.
                    if( _iconCompleteButNotClaimed == null )
                        _iconCompleteButNotClaimed = new AnimatedObject2d();

                    _iconCompleteButNotClaimed.AnimationSetPath = _iconCompleteButNotClaimedAnimationSet;
                    _iconCompleteButNotClaimed.Init();
                }
            }
        }

        Vector2 _iconCompleteButNotClaimedOffset;

        [GameObjectAttributes( GameObjectAttributes.PropertyScope.Instance )]
        [Category("Markers")]
        [Description("")]
        public Vector2 IconCompleteButNotClaimedOffset
        {
            get => _iconCompleteButNotClaimedOffset;
            set => _iconCompleteButNotClaimedOffset = value;
        }


        public override bool CanInteract => true;

        /// <summary>
        /// Gives the key fragment used by all the NPC-based LocIDs: a single NPC gives its own enum
        /// name, and several give a group name chosen by the first entry only.
        /// </summary>
        public string NPCName
        {
            get
            {
                if( NPCTypeNeeded.Count == 1 )
                {
                    return NPCTypeNeeded[0].ToString();
                }
                if( NPCTypeNeeded.Count > 1 )
                {
                    // A first entry outside these seven cases falls through to the empty result.
                    switch( NPCTypeNeeded[0] )
                    {
                        case CameoPickup.CameoType.Dask:
                        case CameoPickup.CameoType.Kala:
                        case CameoPickup.CameoType.Zak:
                            return "NeutrinoKid";

                        case CameoPickup.CameoType.Attila:
                        case CameoPickup.CameoType.Genghis:
                        case CameoPickup.CameoType.Napoleon:
                        case CameoPickup.CameoType.Rasputin:
                            return "PunkFrog";
                    }
                }
                // With an empty list, keys come out with nothing between "mnuNPC" and the suffix.
                return "";
            }
        }

        public string CollectibleName         => CollectiblesTypeNeeded.ToString();

        public LocID CollectibleNameLoc       => new LocID( string.Format( LOCID_COLLECTIBLE_NAME, CollectibleName ) );
        public LocID RevealDescription        => new LocID( string.Format( LOCID_REVEAL_DESCRIPTION, NPCName ) );
        public LocID RedeemableRevealDescription  => new LocID( string.Format( LOCID_REVEAL_DESCRIPTION_REDEEMABLE, NPCName ) );

        public override EnterEventType OnEnterEvent => EnterEventType.PassthroughIfHidden;

        // Popup NPCs
        public LocID Title                    => new LocID( string.Format( LOCID_SIDEMISSION_TITLE, NPCName ) );
        public LocID Description              => new LocID( string.Format( LOCID_SIDEMISSION_DESC, NPCName ) );
        public LocID DescriptionCompleted     => new LocID( string.Format( LOCID_SIDEMISSION_DESCCOMPLETED, NPCName ) );

        // Overview
        public LocID OverviewTitle            => new LocID( string.Format( LOCID_OVERVIEW_TITLE, NPCName ) );
        public string OverviewAnimationPath   => string.Format( ANIM_OVERVIEW_PATH, NPCName );
        public string OverviewAnimationName   => string.Format( ANIM_OVERVIEW_NAME, NPCName );
        public LocID OverviewDescription      => new LocID( string.Format( LOCID_OVERVIEW_DESCRIPTION, NPCName ) );
        /// <summary>
        /// Keeps the extra icon attached when the waypoint moves, and refreshes the editor's link
        /// drawing.
        /// </summary>
        public override Vector3 Position
        {
            get => base.Position;

            set
            {
                base.Position = value;
                // The 3D position is flattened with ParisMath.To2D before the offset is added,
                // matching Position2D used in Reset and Render.
                _iconCompleteButNotClaimed?.SetPosition( ParisMath.To2D( value ) + _iconCompleteButNotClaimedOffset );
                WorldMap.UpdateLinksEditor();
            }
        }

    #region Methods

        /// <summary>
        /// The animation sets are assigned before base.Init so base setup sees them. The icon path
        /// setter already initialises the icon, and the icon is initialised once more after the
        /// base.
        /// </summary>
        public override void Init()
        {
            AnimationSet = "2d\\Animations\\Menu\\WorldMap\\Dots\\Dots";
            IconCompleteButNotClaimedAnimationSet = "2d\\Animations\\Menu\\WorldMap\\NPCs\\NPCs";
            
            base.Init();

            _iconCompleteButNotClaimed?.Init();
            // Setting up the locked state comes last, after both the base waypoint and the icon
            // are ready.
            SetupLocked();
        }

        public override void Uninit()
        {
            base.Uninit();

            _iconCompleteButNotClaimed?.Uninit();
        }

        public override void Reset()
        {
            base.Reset();


            // Repositioned before the editor check, so the icon is placed correctly in both modes.
            _iconCompleteButNotClaimed?.SetPosition( Position2D + _iconCompleteButNotClaimedOffset );


            if( !ContextManager.Singleton.EditorMode )
            {

                // In game the icon starts hidden, and only RefreshIcon can show it again. In the
                // editor it stays visible for placement.
                if( _iconCompleteButNotClaimed != null )
                {
                    _iconCompleteButNotClaimed.Reset();
                    _iconCompleteButNotClaimed.Visible = false;
                }

                SideMissionCollectible.SideMissionCollectibleType type = GameSettings.Singleton.GetSideMissionCollectibleTypeByID( Id );
                if( type == SideMissionCollectible.SideMissionCollectibleType.Count )
                {
                    var id = GameSettings.Singleton.GetSideMissionID(this.CollectiblesTypeNeeded);
                }
            }

            // Every reset ends on the plain side-mission animation, whatever state is applied
            // later.
            PlayAnimation( "Sidemission", false, 1f );
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            _iconCompleteButNotClaimed?.Tick( deltaTime );
        }

        public override void Render()
        {
            base.Render();

            // In the editor the offset can change without Position being set, so the icon is moved
            // each frame to follow it.
            if( ContextManager.Singleton.EditorMode )
            {
                _iconCompleteButNotClaimed?.SetPosition( Position2D + _iconCompleteButNotClaimedOffset );
            }

            _iconCompleteButNotClaimed?.Render( GetRenderPriority() );
        }

        /// <summary>
        /// Any unlocked waypoint plays the idle animation on all four marker slots (0 to 3), then
        /// re-evaluates the claim icon.
        /// </summary>
        public override void SetupUnlocked()
        {
            base.SetupUnlocked();
            PlayAnimation( "Sidemission", false, 1f );
            PlayMarkerAnimation( "Idle", 0 );
            PlayMarkerAnimation( "Idle", 1 );
            PlayMarkerAnimation( "Idle", 2 );
            PlayMarkerAnimation( "Idle", 3 );

            RefreshIcon();
        }

        /// <summary>
        /// Decides between the completed animation and the claim icon from the local host's save,
        /// and does nothing in the editor or without an icon.
        /// </summary>
        public void RefreshIcon()
        {
            if( !ContextManager.Singleton.EditorMode )
            {
                if( _iconCompleteButNotClaimed != null )
                {
                    _iconCompleteButNotClaimed.Visible = false;

                    bool completed = false;

                    int count = 0;

                    // With no host or no save, the count stays 0 and the mission is treated as not
                    // completed, which keeps the icon hidden.
                    PlayerInfo hostInfo = PlayerManager.Singleton.LocalHostPlayer;
                    if( hostInfo != null && hostInfo.Save != null )
                    {
                        SaveGame save = hostInfo.Save as SaveGame;
                        
                        count = save.GetNumberOfPickupType( CollectiblesTypeNeeded );

                        completed = save.IsSideMissionCompleted( Id );
                    }

                    // A completed mission never shows the claim icon; it switches to the completed
                    // animation instead.
                    if( completed )
                    {
                        PlayAnimation( "Completedsidemission", false, 1f );
                    }
                    else
                    {
                        var totalInLevels = StageList.Singleton.CollectibleList[CollectiblesTypeNeeded].Count;
                        // Shown only when the levels hold at least one such collectible and all
                        // have been gathered: 10 in the levels with 10 collected shows it, 9
                        // collected hides it, and 0 in the levels always hides it.
                        _iconCompleteButNotClaimed.Visible =  totalInLevels > 0 && count >= totalInLevels;
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors SetupUnlocked with the completed animation, but without RefreshIcon, so the icon
        /// keeps whatever visibility it had.
        /// </summary>
        public override void SetupCompleted()
        {
            base.SetupCompleted();

            PlayAnimation( "Completedsidemission", false, 1f );
            PlayMarkerAnimation( "Idle", 0 );
            PlayMarkerAnimation( "Idle", 1 );
            PlayMarkerAnimation( "Idle", 2 );
            PlayMarkerAnimation( "Idle", 3 );
        }

        /// <summary>
        /// The position is saved before the broadcast so it is recorded before the menu change.
        /// </summary>
        public override void Interact(WorldMap worldMap)
        {
            base.Interact( worldMap);

            SaveWaypoint();

            SendMessageAll((int)GameMessageType.GoToSideMissionMenu);
        }

        /// <summary>
        /// Plays the spawn animations on the waypoint and all four markers; EndReveal later puts
        /// them back to idle.
        /// </summary>
        public override void StartReveal()
        {
            base.StartReveal();

            PlayAnimation( "Sidemissionspawn", false, 1f );
            PlayMarkerAnimation( "Spawn", 0 );
            PlayMarkerAnimation( "Spawn", 1 );
            PlayMarkerAnimation( "Spawn", 2 );
            PlayMarkerAnimation( "Spawn", 3 );
        }

        protected override void EndReveal()
        {
            base.EndReveal();

            PlayAnimation( "Sidemission", false, 1f );
            PlayMarkerAnimation( "Idle", 0 );
            PlayMarkerAnimation( "Idle", 1 );
            PlayMarkerAnimation( "Idle", 2 );
            PlayMarkerAnimation( "Idle", 3 );
        }

        /// <summary>
        /// The unlock cheat skips all checks. Unlike RefreshIcon, this reads the networked host's
        /// save.
        /// </summary>
        public override bool CanBeUnlocked()
        {
            if( CheatManager.Singleton.IsActive((int)CheatType.UnlockWorldMap))
                return true;

            PlayerInfo playerInfo = PlayerManager.Singleton.NetworkedHostPlayer;
            if( playerInfo != null )
            {
                SaveGame saveGame = playerInfo.Save as SaveGame;
                if( saveGame != null )
                {
                    foreach( var npcType in NPCTypeNeeded )
                    {
                        // A type counts as met if the player has at least one of it or one still
                        // waiting to be revealed. The first type with neither blocks the unlock.
                        if( saveGame.GetNumberOfCameoType( npcType ) == 0 &&  saveGame.GetNumberOfCameoTypeToReveal( npcType ) == 0)
                        {
                            return false;
                        }
                    }

                    // Reached when every listed type is met, and also when the list is empty.
                    return true;
                }
            }

            // No host player or no SaveGame means the waypoint stays locked.
            return false;
        }

        /// <summary>
        /// Completion is stored in the save under this waypoint's Id; the unlock cheat reports
        /// every waypoint as completed.
        /// </summary>
        public override bool WasCompleted()
        {
            if( CheatManager.Singleton.IsActive((int)CheatType.UnlockWorldMap))
                return true;

            PlayerInfo playerInfo = PlayerManager.Singleton.NetworkedHostPlayer;

            if( playerInfo != null )
            {
                SaveGame saveGame = playerInfo.Save as SaveGame;

                if( saveGame != null )
                {
                    return saveGame.IsSideMissionCompleted( Id );
                }
            }

            return false;
        }

        /// <summary>
        /// Builds an editor label such as "Foo - Cameos: Dask Zak", using the singular "Cameo" when
        /// there is at most one entry.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append(Name + " - Cameo" +  (NPCTypeNeeded.Count>1?"s":"")+":");
            foreach( var n in NPCTypeNeeded )
            {
                sb.Append(" " + Enum.GetName(n.GetType(), n));
            }

            return sb.ToString();
        }
    #endregion
    }
}
