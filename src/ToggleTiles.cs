/*
 * Lets the player mark a rectangle of tiles by holding the right mouse button while a tool of type
 * T is equipped, and keeps the marks in step with the game. Pressing records the start tile and
 * snapshots the current marks. Each cursor move while the button is held rebuilds the marks as the
 * condition-filtered rectangle from start to cursor, draws aims through SpriteRenderer under
 * groupName, and raises the toggle callbacks per tile. Marks are dropped on a location change,
 * when a tile fails the condition, or on switching to a non-T tool unless switchToolKeepMark
 * returns true. SetupEvent must be called for any of this to run.
 */
using Microsoft.Xna.Framework;
using TelteLor;
using StardewModdingAPI;
using StardewModdingAPI.Events;
using StardewValley;
using System;
using System.Collections.Generic;

#nullable disable
public class ToggleTiles<T> where T : Tool
{
    private string groupName;
    private GameLocation _toggleLocation;
    /// <summary>
    /// A null condition accepts every tile.
    /// </summary>
    private Func<Vector2, GameLocation, bool> _condition;
    /// <summary>
    /// This and switchToolKeepMark are invoked without a null check, so both must be supplied.
    /// </summary>
    private Func<bool> _inputEnable;
    public Action<Vector2> onTileToggled;
    public Action<Vector2> onTileUnToggled;
    public Func<bool> _switchToolKeepMark;
    public Vector2 _startTile;
    public Color markColor { get; private set; }

    private List<Vector2> _toggleTiles = new List<Vector2>();
    /// <summary>
    /// Stores the last mouse tile a rebuild was done for, so moving within the same tile does
    /// nothing.
    /// </summary>
    private Vector2 _performToggleTile = Vector2.Zero;
    private bool _isRightButtonHolding = false;
    private List<Vector2> _prevToggleTiles = new List<Vector2>();

    public ToggleTiles(string groupName, Func<Vector2, GameLocation, bool> condition, Func<bool> inputEnable, Func<bool> switchToolKeepMark)
    {
        this.groupName = groupName;
        _condition = condition;
        _inputEnable = inputEnable;
        _switchToolKeepMark = switchToolKeepMark;
        markColor = Color.White;
    }

    public ToggleTiles<T> SetColor(Color color)
    {
        markColor = color;
        return this;
    }

    public void SetupEvent(IModEvents modEvents)
    {
        modEvents.Input.ButtonPressed += OnButtonPressed;
        modEvents.Input.ButtonReleased += OnButtonReleased;
        modEvents.Input.CursorMoved += OnCursorMoved;
        modEvents.GameLoop.UpdateTicked += OnUpdateTicked;
        EventPatcher.onAfterToolIndexChange += OnToolIndexChange;
    }

    public bool Contains(Vector2 tile)
    {
        return _toggleTiles.Contains(tile);
    }

    public void Clear()
    {
        SpriteRenderer.ClearAim(groupName);
        foreach (var tile in _toggleTiles)
            onTileUnToggled?.Invoke(tile);
        _toggleTiles.Clear();
    }

    private void OnButtonPressed(object sender, ButtonPressedEventArgs e)
    {
        if (!Context.IsWorldReady)
            return;
        if (Game1.activeClickableMenu != null)
            return;
        if (e.Button == SButton.MouseRight)
        {
            _isRightButtonHolding = true;
            var mouseTile = StardewUtility.GetMouseTile();
            _startTile = mouseTile;
            _prevToggleTiles.Clear();
            _prevToggleTiles.AddRange(_toggleTiles);
            UpdateToggleTile();
        }
    }

    private void OnButtonReleased(object sender, ButtonReleasedEventArgs e)
    {
        if (!Context.IsWorldReady)
            return;
        if (e.Button == SButton.MouseRight)
        {
            _isRightButtonHolding = false;
            _performToggleTile = Vector2.Zero;
            // Clicking once on the tile that was already the only mark unmarks it. The press
            // rebuilds the marks to just that tile, so the snapshot and the current list both hold
            // only it, and release then clears.
            if (_toggleTiles.Count == 1 && _prevToggleTiles.Count == 1 && _toggleTiles[0] == _prevToggleTiles[0])
                Clear();
        }
    }

    private void OnUpdateTicked(object sender, UpdateTickedEventArgs e)
    {
        // Marks belong to one location, and this runs every tick, so leaving that location drops
        // them.
        if (_toggleLocation != Game1.player.currentLocation && _toggleTiles.Count > 0)
            Clear();
        for (int i = 0; i < _toggleTiles.Count; i++)
        {
            var tile = _toggleTiles[i];
            if (_condition != null && !_condition(tile, _toggleLocation))
            {
                RemoveToggleTile(tile);
                // Removal shifts later entries down one index, so the index steps back to revisit
                // that slot.
                i--;
            }
        }
    }

    private void OnToolIndexChange(EventArgsToolIndexChange e)
    {
        if (_switchToolKeepMark())
            return;
        if (!(Game1.player.CurrentTool is T))
            Clear();
    }

    public void SetTile(Vector2 tile, bool isMark)
    {
        _toggleLocation = Game1.player.currentLocation;
        if (isMark)
            AddToggleTile(tile);
        else
            RemoveToggleTile(tile);
    }

    private void AddToggleTile(Vector2 tile)
    {
        if (_toggleTiles.Contains(tile))
            return;
        // The aim key is built from the coordinates, so RemoveAim finds the same entry using the
        // same format.
        SpriteRenderer.SetAim(groupName, $"{tile.X},{tile.Y}", tile, markColor);
        _toggleTiles.Add(tile);
        onTileToggled?.Invoke(tile);
    }

    private void RemoveToggleTile(Vector2 tile)
    {
        if (!_toggleTiles.Contains(tile))
            return;
        SpriteRenderer.RemoveAim(groupName, $"{tile.X},{tile.Y}");
        _toggleTiles.Remove(tile);
        onTileUnToggled?.Invoke(tile);
    }

    public void OnCursorMoved(object sender, CursorMovedEventArgs e)
    {
        UpdateToggleTile();
    }

    private void UpdateToggleTile()
    {
        if (!_inputEnable())
            return;
        if (Game1.player.CurrentTool == null || !(Game1.player.CurrentTool is T))
            return;
        if (!Game1.player.canMove)
            return;
        if (!_isRightButtonHolding)
            return;

        _toggleLocation = Game1.player.currentLocation;
        var mouseTile = StardewUtility.GetMouseTile();
        if (_performToggleTile == mouseTile)
            return;
        _performToggleTile = mouseTile;
        var tiles = GetRectTiles(_startTile, mouseTile);
        DrawOutline(_startTile, mouseTile);
        bool anyToggled = false;
        // Because each rebuild starts from empty, every old mark is reported as un-toggled and
        // every new one as toggled, even tiles present in both.
        Clear();
        foreach (var tile in tiles)
        {
            if (_condition != null && !_condition(tile, _toggleLocation))
                continue;
            AddToggleTile(tile);
            anyToggled = true;
        }
        // The sound plays only when at least one tile passed the condition.
        if (anyToggled)
            Game1.playSound("glug");
    }

    private List<Vector2> GetRectTiles(Vector2 start, Vector2 end)
    {
        var result = new List<Vector2>();
        // Walks from start toward end in whichever direction each axis needs, including both ends.
        // Start (5,2) and end (3,3) give x 5,4,3 and y 2,3, six tiles in all; equal coordinates
        // give a single column or row.
        for (int x = (int)start.X; end.X > start.X ? x <= end.X : x >= end.X; x += end.X > start.X ? 1 : -1)
        {
            for (int y = (int)start.Y; end.Y > start.Y ? y <= end.Y : y >= end.Y; y += end.Y > start.Y ? 1 : -1)
                result.Add(new Vector2(x, y));
        }
        return result;
    }

    private void DrawOutline(Vector2 start, Vector2 end)
    {
        // Previously drawn tiles are cleared first, then only tiles on the rectangle's border rows
        // and columns are drawn.
        SpriteRenderer.ClearTiles();
        foreach (var tile in GetRectTiles(start, end))
        {
            if (tile.X == start.X || tile.X == end.X || tile.Y == start.Y || tile.Y == end.Y)
                SpriteRenderer.DrawTile(tile, 0.5f, 0.5f, 0);
        }
    }
}
