/*
 * Builds a custom-game settings menu: one dipswitch item per CustomGameSetting, in a
 * SelectionMenuControl. Init must run first, because it stores the control that SetupSettings and
 * OptionChanged use. SetupSettings adds the items in enum order, so each item's index in Items
 * matches its setting's position, and every Items[(int)setting] lookup depends on that.
 * RefreshSettingValues copies the local profile's active flags onto the switches without a change
 * animation. When the player toggles a switch, OptionChanged forces off every setting that clashes
 * with it and raises HasChanged.
 */
using Microsoft.Xna.Framework;
using CalteRia;
using CalteRia.Audio;
using CalteRia.Controller;
using CalteRia.Menu.Control;
using CalteRia.System.Localisation;
using Paris.Game.Data;
using Paris.Game.Menu.Control;
using Paris.Game.System;
using Paris.System.Input;

namespace Paris.Game.Menu;

public class CustomGameConfigMenu
{
	private static readonly int DIPSWITCH_TEXT_OFFSET_X = 160;

	private static readonly int DIPSWITCH_SWITCH_OFFSET_X = 184;

	private SelectionMenuControl _selectionControl;

	public bool HasChanged { get; set; }

	public void Init(SelectionMenuControl selectionControl)
	{
		CustomGameDipswitchSelectionItem.PreloadAssets();
		_selectionControl = selectionControl;
	}

	private CustomGameDipswitchSelectionItem AddOptionsItem(CustomGameSetting setting)
	{
		// The localisation key is "customGame" followed by the enum member's name, so each setting
		// needs a matching string.
		LocID locID = new LocID("customGame" + setting);
		CustomGameDipswitchSelectionItem customGameDipswitchSelectionItem = (CustomGameDipswitchSelectionItem)_selectionControl.Add(new CustomGameDipswitchSelectionItem(locID, DIPSWITCH_SWITCH_OFFSET_X, GameColors.TextSelected, GameColors.TextDeselected, GameColors.TextDisabled)
		{
			TextOffset = (float)DIPSWITCH_TEXT_OFFSET_X * Vector2.UnitX,
			Tag = setting,
			OptionChangedCallback = OptionChanged
		});
		customGameDipswitchSelectionItem.Setup();
		return customGameDipswitchSelectionItem;
	}

	public void SetupSettings()
	{
		// Clearing first keeps repeated calls from stacking duplicate rows, which would break the
		// index lookups.
		_selectionControl.Clear();
		for (CustomGameSetting customGameSetting = CustomGameSetting.Freeplay; customGameSetting < CustomGameSetting.Count; customGameSetting++)
		{
			AddOptionsItem(customGameSetting);
		}
	}

	public void RefreshSettingValues(SelectionMenuControl selectionControl)
	{
		for (CustomGameSetting customGameSetting = CustomGameSetting.Freeplay; customGameSetting < CustomGameSetting.Count; customGameSetting++)
		{
			CustomGameDipswitchSelectionItem item = (CustomGameDipswitchSelectionItem)selectionControl.Items[(int)customGameSetting];
			// The switch shows only the stored state, and the change animation is suppressed
			// because nothing was toggled.
			item.Value = CustomGameConfig.Singleton.LocalProfile.IsActive(customGameSetting);
			item.ApplySwitchAnimation(changed: false);
		}
	}

	private void OptionChanged(SelectionItem selection)
	{
		CustomGameDipswitchSelectionItem changedItem = (CustomGameDipswitchSelectionItem)selection;
		CustomGameSetting setting = (CustomGameSetting)changedItem.Tag;
		for (CustomGameSetting customGameSetting = CustomGameSetting.Freeplay; customGameSetting < CustomGameSetting.Count; customGameSetting++)
		{
			if (CustomGameConfig.IsIncompatibleSetting(setting, customGameSetting))
			{
				CustomGameDipswitchSelectionItem clashingItem = (CustomGameDipswitchSelectionItem)_selectionControl.Items[(int)customGameSetting];
				bool wasActive = clashingItem.Value;
				clashingItem.Value = false;
				// A clashing switch that was already off is left as it was, so its animation is
				// flagged as a change only when it actually turns from on to off.
				clashingItem.ApplySwitchAnimation(clashingItem.Value != wasActive);
			}
		}
		AudioManager.Singleton.PlaySound(MenuSounds.Select, -1);
		HasChanged = true;
	}

	public void Show(MenuController controller, SelectionMenuControl selectionControl)
	{
		selectionControl.RefreshPositioning();
	}
}
