/*
 * A menu selection entry that shows one achievement as a 262×40 nine-patch frame holding the
 * title, description and status text, with a framed icon to its right. Until UpdateStatus is given
 * a save, _lastSave is null, the status string is empty and the achievement is treated as locked.
 * UpdateStatus re-plays the description, stores the save, builds the upper-case status text and
 * picks the icon animation. Hidden achievements stay hidden until the last save passed in shows
 * them unlocked. Tick advances the icon animation, and Render lays everything out relative to pos
 * plus the item's own position.
 */
using CalteRia;
using CalteRia.Controller;
using CalteRia.DialogSystem;
using CalteRia.Graphics;
using CalteRia.Graphics.Animations;
using CalteRia.Graphics.Font;
using CalteRia.Menu.Control;
using CalteRia.Save;
using CalteRia.System.Achievements;
using CalteRia.System.Helper;
using Microsoft.Xna.Framework;
using System;
using System.Text;
using static CalteRia.Graphics.Renderer;

namespace Paris.Game.System.Achievements;
public class AchievementSelectionItem : SelectionItem
{
	static readonly FontID TITLE_FONT = new FontID("NutshellNewsEmboss");
	static readonly FontID DESCRIPTION_FONT = new FontID("AverageJoe");

	AchievementInfo _achievementInfo;

	StatsAchievementsSave _lastSave;


	public override bool Hidden
	{
		get
		{
			// This depends on _lastSave, so a hidden achievement is revealed only after
			// UpdateStatus receives a save in which it is unlocked; the setter only forwards to
			// the base property.
			return _achievementInfo.Hidden && !Unlocked();
		}
		set => base.Hidden = value;
	}

	NinePatchControl _bg = new NinePatchControl();
	NinePatchControl _achIconBg = new NinePatchControl();
	AnimatedObject2d _achIcon = new AnimatedObject2d();
	Dialog _description = new Dialog();

	string _status = "";

	public AchievementSelectionItem(AchievementInfo achievement) : base()
	{
		_achievementInfo = achievement;

		_bg.TexturePath = @"Menu\Window\WindowNinePatch";
		_bg.MarginBottom = 8;
		_bg.MarginTop = 8;
		_bg.MarginLeft = 8;
		_bg.MarginRight = 8;
		_bg.Size = new Rectangle(0, 0, 262, 40);

		_description.OutlineColor = Color.Black;
		_description.BoxSize = new Vector2(262 - 18, 26);
		_description.LineOffset = new Vector2(0, 12);
		_description.TextFont = DESCRIPTION_FONT;
		_description.Init();
		// GoToEndOfBlock is called right after Play so the dialog starts at the end of the played
		// text.
		_description.Play(_achievementInfo.Description.GetString());
		_description.GoToEndOfBlock();

		_achIconBg.TexturePath = @"Menu\Window\WindowNinePatch";
		_achIconBg.MarginBottom = 8;
		_achIconBg.MarginTop = 8;
		_achIconBg.MarginLeft = 8;
		_achIconBg.MarginRight = 8;
		_achIconBg.Size = new Rectangle(0, 0, 37, 37);

		_achIcon.AnimationSetPath = @"2d\Animations\Menu\Achievement\Achievement";
		_achIcon.Init();
	}

	/// <summary>
	/// A null save counts as locked, and any non-zero lock state for the ID counts as unlocked.
	/// </summary>
	bool Unlocked() => _lastSave != null && _lastSave.AchievementLockState[_achievementInfo.ID] != 0;

	public void UpdateStatus(StatsAchievementsSave save)
	{
		_description.Play(_achievementInfo.Description.GetString());
		_description.GoToEndOfBlock();
		_lastSave = save;

		_status = _achievementInfo.GetStateString(save).ToUpper();
		if (Unlocked()) {
			// Each unlocked achievement plays the animation named by its ID in camel case, while
			// every locked one shares the "Locked" animation.
			_achIcon.CurrentAnimationName = _achievementInfo.ID.ToCamelCase();
		}
		else {
			_achIcon.CurrentAnimationName = "Locked";
		}
	}

	public override void Tick(bool selected, bool hovered, float deltaTime)
	{
		base.Tick(selected, hovered, deltaTime);
		_achIcon.Tick(deltaTime);
	}


	public override void Render(Vector2 pos, bool selected, bool centered, float renderPriority)
	{
		base.Render(pos, selected, centered, renderPriority);

		var r = Renderer.Singleton;

		var renderPos = pos + Position2D;
		_bg.Position2D = renderPos;
		_bg.Render();

		var textColor = GameColors.Blue;
		var outlineColor = textColor;
		if (selected) {
			textColor = Color.White;
			outlineColor = GameColors.Yellow;
		}
		// draw title
		r.DrawText(TITLE_FONT.GetFontIndex(), renderPos + new Vector2(10, 4), _achievementInfo.Title.GetString(), outlineColor, Color.Black);
		// draw description
		_description.Position = renderPos + new Vector2(10, 18);
		_description.TextColor = textColor;
		_description.Render();
		// draw status
		r.DrawTextAligned(TITLE_FONT.GetFontIndex(), renderPos + new Vector2(262 - 12, 40), _status, textColor, Color.Black, Alignment.Right);

		// frame around icon
		_achIconBg.Position2D = renderPos + new Vector2(262 + 4, 1);
		_achIconBg.Render();

		// draw icon
		_achIcon.SetPosition(_achIconBg.Position2D + new Vector2(2, 2));
		_achIcon.Render();
	}
}
