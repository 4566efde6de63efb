/*
 * Each tick, after the base menu tick, reads input from every local player's controller and passes
 * it to per-player virtual handlers that derived menus override. The base handlers do nothing, and
 * Accept and Cancel return false. Within one tick a player fires at most one of Accept or Cancel,
 * at most one vertical move and at most one horizontal move.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using Paris;
using CalteRia.Menu;
using CalteRia.Menu.Control;
using CalteRia.System;
using Paris.System.Input;
using CalteRia.Controller;


namespace CalteRia.Menu;

public class MultiplayerMenuBase : MenuBase
{
    public MultiplayerMenuBase(MenuButtons activeButtons, string menu) : base(activeButtons, menu)
    { }

    public override void Tick(float deltaTime)
    {
        base.Tick(deltaTime);
        foreach (PlayerInfo player in PlayerManager.Singleton.Players)
        {
            // Remote players are skipped, so only controllers on this machine drive the menu.
            if (!player.IsLocalPlayer) continue;
            MainController controller = player.Controller;
            ParisInputType controllerType = controller.GetControllerType();
            // Accept is checked first, so it wins if both buttons trigger in the same tick. The
            // handler's bool result is ignored here.
            if (controller.MenuAccept.IsJustTriggered(controllerType))
            {
                Accept(player);
                controller.MenuAccept.Reset();
            }
            else if (controller.MenuCancel.IsJustTriggered(controllerType))
            {
                Cancel(player);
                controller.MenuCancel.Reset();
            }

            // A positive Y is treated as up and a negative Y as down.
            Vector2 direction = controller.GetDirection(controller.MenuMove, true, false);
            if (direction.Y > 0f)
            {
                PressedUp(player);
            }
            else if (direction.Y < 0f)
            {
                PressedDown(player);
            }

            // This check is separate from the vertical one, so a diagonal input calls both a
            // vertical and a horizontal handler.
            if (direction.X < 0f)
            {
                PressedLeft(player);
            }
            else if (direction.X > 0f)
            {
                PressedRight(player);
            }
        }
    }

    virtual public bool Accept(PlayerInfo player)
    {
        return false;
    }

    virtual public bool Cancel(PlayerInfo player)
    {
        return false;
    }

    virtual public void PressedUp(PlayerInfo player)
    {
    }

    virtual public void PressedDown(PlayerInfo player)
    {
    }

    virtual public void PressedLeft(PlayerInfo player)
    {
    }

    virtual public void PressedRight(PlayerInfo player)
    {
    }
}
