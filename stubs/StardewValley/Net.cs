// Stand-in for the game's net fields (Netcode), its network types (StardewValley.Network) and its
// map library (xTile): plain values that the host and the mod read and set.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Netcode
{
    public class NetField<T>
    {
        /// <summary>
        /// A plain property in this stub: setting it sends nothing to other players and raises no
        /// change event, unlike the game's net fields.
        /// </summary>
        public T Value { get; set; }

        public NetField(T value = default) { Value = value; }
    }

    public class NetStringDictionary<TValue> : Dictionary<string, TValue>
    {
        public new int Count() => base.Count;
    }
}

namespace StardewValley.Network
{
    public class NetPosition : Netcode.NetField<Vector2>
    {
        public Vector2 Get() => Value;
    }

    public class LocationWeather
    {
        public bool IsRaining { get; set; }
        public bool IsGreenRain { get; set; }
        public bool IsSnowing { get; set; }
        public bool IsLightning { get; set; }
        public bool IsDebrisWeather { get; set; }
    }

    public class NetWorldState
    {
        public Dictionary<string, LocationWeather> weather = new();

        public LocationWeather GetWeatherForLocation(string contextId)
        {
            if (!weather.TryGetValue(contextId, out var w))
                weather[contextId] = w = new LocationWeather();
            return w;
        }
    }
}

namespace xTile.Dimensions
{
    public struct Rectangle
    {
        public int X, Y, Width, Height;

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }
    }
}

namespace xTile.Tiles
{
    public class Tile
    {
        public int TileIndex;
        public Dictionary<string, string> TileIndexProperties = new();

        public Tile(int tileIndex) { TileIndex = tileIndex; }
    }

    public class TileArray
    {
        private readonly Tile[,] _tiles;

        public TileArray(int width, int height) { _tiles = new Tile[width, height]; }

        /// <summary>Null where no tile is set, outside the layer too.</summary>
        public Tile this[int x, int y]
        {
            get => x >= 0 && y >= 0 && x < _tiles.GetLength(0) && y < _tiles.GetLength(1) ? _tiles[x, y] : null;
            set => _tiles[x, y] = value;
        }
    }
}

namespace xTile.Layers
{
    public class Layer
    {
        public string Id;
        public xTile.Tiles.TileArray Tiles;

        public Layer(string id, int width, int height) { Id = id; Tiles = new xTile.Tiles.TileArray(width, height); }
    }
}

namespace xTile
{
    public class Map
    {
        public List<Layers.Layer> Layers = new();

        public Layers.Layer GetLayer(string id) => Layers.Find(l => l.Id == id);
    }
}
