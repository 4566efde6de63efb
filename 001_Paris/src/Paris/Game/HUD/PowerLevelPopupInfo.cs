using CalteRia.System.Localisation;

namespace Paris.Game.HUD
{
    /// <summary>
    /// One queued power level or perk popup. A number given with a text is formatted into it.
    /// Character 0xFF means no character portrait.
    /// </summary>
    public class PowerLevelPopupInfo
    {
        public PowerLevelPopupInfoType Type { get; }
        public byte Character { get; }
        public int Palette { get; }
        public LocID Description { get; }
        public int? DescriptionNumber { get; }
        public LocID Details { get; }
        public int? DetailsNumber { get; }

        public PowerLevelPopupInfo(PowerLevelPopupInfoType type, byte character, int palette, LocID description, LocID details)
            : this(type, character, palette, description, null, details, null)
        {
        }

        public PowerLevelPopupInfo(PowerLevelPopupInfoType type, byte character, int palette, LocID description, int? descriptionNumber, LocID details, int? detailsNumber)
        {
            Type = type;
            Character = character;
            Palette = palette;
            Description = description;
            DescriptionNumber = descriptionNumber;
            Details = details;
            DetailsNumber = detailsNumber;
        }
    }
}
