/*
 * Packs a List<Tile> into one JSON string of space-separated "TileID,Effect" pairs, with the
 * effect stored as its integer value, and unpacks it again. Parsing is lenient: a bad pair still
 * adds a tile instead of stopping the list.
 */
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CalteRia.Graphics.Playfield;
using System;
using System.Collections.Generic;

namespace CalteRia.System.Serializer
{
    public class TilesConverter : JsonConverter, IStringConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(List<Tile>);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var list = value as List<Tile>;
            var str = String.Empty;
            foreach(var tile in list)
            {
                // Each pair ends with a space, so tiles (5, None) and (7, FlipHorizontally) give
                // "5,0 7,1 ", and an empty list gives an empty string.
                str = String.Format("{0}{1},{2} ", str, tile.TileID, (int)tile.Effect);
            }

            writer.WriteValue(str);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            string val = (string)reader.Value;
            return FromString(val, objectType);
        }

        public object FromString(string value, Type objectType)
        {
            var toReturn = new List<Tile>();
            // RemoveEmptyEntries drops the trailing space and any doubled spaces, so the list gets
            // one tile per pair.
            var tiles = value.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var tile in tiles)
            {
                var splits = tile.Split(',');
                var item = new Tile();
                try
                {
                    // TryParse failures yield 0 and SpriteEffects.None; a pair with no comma
                    // throws on splits[1] before either field is assigned, so that tile keeps the
                    // values of a new Tile.
                    int.TryParse(splits[0], out var tileid);
                    Enum.TryParse<SpriteEffects>(splits[1], false, out var effect);

                    item.TileID = tileid;
                    item.Effect = effect;
                }
                catch (Exception ex)
                {
                }
                toReturn.Add(item);
            }

            return toReturn;
        }
    }
}
