/*
 * Automates axe work for the local player in Stardew Valley. Each farmer move checks for a held
 * axe (or switches to one), collects nearby tiles with twigs, trees, seeds, stumps, logs or
 * user-marked targets, and starts one real swing toward an adjacent target. The collected tiles
 * wait in _actionTiles until the use-tool hook runs DoAxe, which schedules extra swings of a
 * shared hidden axe on them, limited by the efficiency setting and the stamina reserve. A hotkey
 * toggles the feature, another marks or unmarks tiles around the nearest markable target, and
 * damage events start a cooldown that blocks auto-switching.
 */
using StardewModdingAPI;
using StardewModdingAPI.Events;

using StardewValley;
using StardewValley.Extensions;
using StardewValley.Menus;
using StardewValley.Tools;
using StardewValley.GameData;
using StardewValley.Locations;
using StardewValley.TerrainFeatures;

using Microsoft.Xna.Framework;

using System;
using System.Collections.Generic;
using System.Reflection;
using TelteLor;
using TelteLor.Expansion;

using static TelteLor.StardewUtility;
using Netcode;

public class Processing
{
    /// <summary>
    /// Save data getter; it is stored here but nothing in this class reads it.
    /// </summary>
    private Func<ModSave> saveData;
    private Func<ModConfig> _getConfig;
    /// <summary>
    /// Calls the getter on every access, so config changes take effect without rebuilding this
    /// object.
    /// </summary>
    private ModConfig _config => _getConfig();
    /// <summary>
    /// One hidden axe shared by every instance and every batch; DoAxe copies the held axe's upgrade
    /// level and user onto it before each batch.
    /// </summary>
    private static Axe _fakeAxe;

    /// <summary>
    /// Holds the user-marked tiles; TryGetTiles treats any marked tile as a target even if no other
    /// test accepts it.
    /// </summary>
    private ToggleTiles<Axe> _toggleTiles;

    private GameLocation _currentLocation;

    /// <summary>
    /// The axe the stump, log and mark tests read for its upgrade level; while it is null, they all
    /// reject every tile.
    /// </summary>
    private Axe _currentAxe;

    /// <summary>
    /// Extra swings per batch, counting a target under the real swing; the default of 1 means the
    /// real swing alone when it lands on a target.
    /// </summary>
    private int GetEfficiency(Axe axe)
    {
        if (_config.useCustomEfficiency)
        {
            return _config.efficiency;
        }
        else return 1;
    }

    /// <summary>
    /// Range 1 means only the tile the tool faces; range N above 1 means the tiles within N minus 1
    /// of the farmer's tile, so the default 2 gives a radius of 1.
    /// </summary>
    private int GetRange(Axe axe)
    {
        if (_config.useCustomRange)
        {
            return _config.range;
        }
        else return 2;
    }

    /// <summary>
    /// Filled by OnFarmerMove and emptied by OnUseTool; several moves before one tool use can add
    /// the same tile more than once.
    /// </summary>
    private List<Vector2> _actionTiles = new List<Vector2>();
    /// <summary>
    /// Keeps the low-stamina message to one showing until stamina is back above the reserve.
    /// </summary>
    private bool _staminaNotificationBeenDisplayed = false;
    /// <summary>
    /// Time of the last auto-switch or combat hit; TryAutoSwitch waits until Time.time is at least
    /// 1 past it.
    /// </summary>
    private float _startSwitchCDTime = 0f;

    public Processing(Func<ModSave> getData, Func<ModConfig> getConfig)
    {
        saveData = getData;
        _getConfig = getConfig;
        // The two lambdas read the config each time, so turning marking on or off applies at once.
        _toggleTiles = new ToggleTiles<Axe>("Axe", IsTileCanMark, () => { return _config.usingMark; }, () => { return _config.switchToolKeepMark; });
        _toggleTiles.SetColor(new Color(0.8f, 0.3f, 0.15f, 0.9f));
    }

    /// <summary>
    /// 初始化委托方法
    /// </summary>
    public void SetupEvent(IModEvents modEvents)
    {
        //根据Config初始化Patcher
        Patcher.SetupPatcher();

        //Game

        modEvents.GameLoop.UpdateTicked += OnUpdateTicked;

        // The handlers on these patcher events and on the SMAPI events below are added once here;
        // calling this twice would add them twice.
        EventPatcher.onFarmerMove += OnFarmerMove;
        EventPatcher.onUseTool += OnUseTool;

        EventPatcher.onAfterMonsterDamage += OnEnemyTakeDamage;
        EventPatcher.onAfterFarmerTakeDamage += OnFarmerTakeDamage;
        modEvents.Input.ButtonPressed += OnButtonPressed;

        _toggleTiles.SetupEvent(modEvents);
    }

    private void OnFarmerMove(EventArgsFarmerRun e)
    {
        Farmer farmer = Game1.player;
        if (!Context.IsWorldReady) return;
        if (!_config.enable) return;
        if (Game1.activeClickableMenu != null) return;
        if (farmer.currentLocation == null) return;
        if (!farmer.canMove || farmer.UsingTool || farmer.isRidingHorse()) return;
        // Worked out once before auto-switching so the switch and the swing use the same reading.
        bool staminaIsEnough = IsStaminaEnough();
        //检测是否已经使用工具
        if (_config.autoSwitch && !TryGetCurrentAxe(out var _))
        {
            // A true result ends this move even when no tiles were found, so the new axe is not
            // swung in the same move.
            if (TryAutoSwitch(staminaIsEnough)) return;
        }

        if (TryGetCurrentAxe(out var axe))
        {
            // Kept up to date before TryGetTiles because the stump and log tests read its upgrade
            // level.
            _currentAxe = axe;
            if (!staminaIsEnough)
            {
                //耐力不够
                if (_config.staminaNotification && !_staminaNotificationBeenDisplayed)
                {
                    Game1.showGlobalMessage(Trs.Get("Notification.LowStamina"));
                    _staminaNotificationBeenDisplayed = true;
                }
                return;
            }
            else _staminaNotificationBeenDisplayed = false;
            //尝试获取区域
            if (!TryGetTiles(GetRange(axe), out var tiles, out var near)) return;

            // TryGetTiles returned true only if near has at least one tile, so a random pick
            // always has something to choose from.
            Vector2 tile = near.GetRandomOne();
            // Turning toward the tile's pixel position and setting lastClick there aims the real
            // swing at that tile.
            farmer.FacingDirection = farmer.getGeneralDirectionTowards(tile * Game1.tileSize);
            farmer.lastClick = tile * Game1.tileSize;
            // Zero power keeps this a plain single swing with no charge.
            farmer.toolPower.Value = 0;
            farmer.BeginUsingTool();
            farmer.EndUsingTool();

            //将需要操作的区域添加
            _actionTiles.AddRange(tiles);
        }
    }

    //当使用工具时
    private void OnUseTool(Farmer farmer)
    {
        if (!_config.enable) return;
        if (farmer.CurrentTool == null || !(farmer.CurrentTool is Axe)) return;
        //有没有要操作的区域
        if (_actionTiles.Count == 0) return;

        // The queue is handled in one pass and then cleared, so a tile is never used by two tool
        // uses.
        DoAxe(_actionTiles);

        _actionTiles.Clear();
    }

    private void OnButtonPressed(object sender, ButtonPressedEventArgs e)
    {
        if (!Context.IsWorldReady) return;
        if (Game1.activeClickableMenu != null) return;
        if (e.Button == _config.toggleHotkey)
        {
            _config.enable = !_config.enable;
            // Shows the press message with {value} swapped for the translated enabled or disabled
            // word.
            Game1.showGlobalMessage(Trs.Get("GMCM.ToggleHotkey.Press").Replace("{value}", Trs.Get(_config.enable ? "GMCM.ToggleHotkey.Enable" : "GMCM.ToggleHotkey.Disable")));
        }

        if (e.Button == _config.markNearestTileKey)
        {
            MarkNearestTiles();
        }
    }

    /// <summary>
    /// Finds the markable tile nearest to the farmer within 10 tiles and turns marking on or off
    /// for it and its neighbors.
    /// </summary>
    private void MarkNearestTiles()
    {
        Farmer farmer = Game1.player;
        if (farmer.CurrentTool == null || !(farmer.CurrentTool is Axe)) return;

        GameLocation location = farmer.currentLocation;
        Vector2 playerTile = StardewUtility.GetCharterTile(Game1.player);
        List<Vector2> tiles = StardewUtility.GetTilesByRange(playerTile, 10);

        // A position no real tile uses, so finding it later means no tile was markable.
        Vector2 nearestTile = new Vector2(-32768, -32768);
        float nearestDistance = float.MaxValue;

        foreach (Vector2 tile in tiles)
        {
            if (IsTileCanMark(tile, location))
            {
                //如果可以标记
                //那么以像素形式获取tile距离玩家的距离
                Vector2 tilePixels = tile * Game1.tileSize;
                // Compares the tile's top-left pixel to the farmer's pixel position; a strictly
                // smaller distance is needed to replace the best, so the first of two equal tiles
                // wins.
                float distance = Vector2.Distance(tilePixels, farmer.Position);
                if (distance < nearestDistance)
                {
                    nearestTile = tile;
                    nearestDistance = distance;
                }
            }
        }

        if (nearestTile != new Vector2(-32768, -32768))
        {
            //找到有效坐标
            //开始获取标记状态
            bool isMark = !_toggleTiles.Contains(nearestTile);

            List<Vector2> markTiles;
            // A range of 1 or less marks only the nearest tile. A range of N covers it and radius N
            // minus 1 around it.
            if (_config.MarkNearestTileRange <= 1) markTiles = new List<Vector2>() { nearestTile };
            else markTiles = StardewUtility.GetTilesByRange(nearestTile, _config.MarkNearestTileRange - 1);
            // Added even when the range list already holds it, so the nearest tile is always set.
            markTiles.Add(nearestTile);

            foreach (Vector2 tile in markTiles)
            {
                // Each tile in the group is tested again, so neighbors that cannot be marked are
                // skipped.
                if (IsTileCanMark(tile, location))
                {
                    _toggleTiles.SetTile(tile, isMark);
                }
            }

            Game1.playSound("glug");
        }
        else
        {
            //播放无效音效
            Game1.playSound("cancel");
        }
    }

    /// <summary>
    /// Stamina as a percentage of the maximum must be strictly above retainStamina; for example 54
    /// of 270 is 20, so a reserve of 20 returns false.
    /// </summary>
    private bool IsStaminaEnough()
    {
        var player = Game1.player;
        var current = player.Stamina;
        var max = player.MaxStamina;
        var pct = current / max * 100;
        return pct > _config.retainStamina;
    }

    //返回是否跳过
    private bool TryAutoSwitch(bool isStaminaEnough)
    {
        //无耐力时禁止切换工具
        if (!isStaminaEnough) return false;
        //输入到停止耐力卡顿的冷却时间前禁止切换工具
        if (Time.time - _startSwitchCDTime < 1f) return false;
        // Assigned before the tile search because the stump and log tests need an axe to read its
        // upgrade level.
        _currentAxe = TelteLor.StardewUtility.GetFirstToolFormToolBar<Axe>(Game1.player, out int index);
        if (_currentAxe == null) return false;
        // The toolbar slot is changed only when a target is in reach, but the method returns true
        // either way once an axe was found.
        if (TryGetTiles(GetRange(_currentAxe), out var _, out var __))
        {
            Game1.player.CurrentToolIndex = index;
            _startSwitchCDTime = Time.time;
        }
        return true;
    }

    /// <summary>
    /// Returns true only when at least one target is within 1 tile of the player; tiles holds every
    /// target in range, near holds the ones the real swing can reach.
    /// </summary>
    private bool TryGetTiles(int range, out List<Vector2> tiles, out List<Vector2> near)
    {
        var farmer = Game1.player;
        GameLocation location = farmer.currentLocation;
        //缓存区域
        List<Vector2> rangeTiles = new List<Vector2>();
        //返回区域
        tiles = new List<Vector2>();
        near = new List<Vector2>();

        Vector2 toolLocation = GetFarmerToolLocation(Game1.player);
        if (range == 1)
        {
            rangeTiles.Add(toolLocation);
        }
        if (range > 1)
        {
            rangeTiles.AddRange(GetTilesByRange(GetFarmerTile(Game1.player), range - 1));
        }

        for (int i = 0; i < rangeTiles.Count; i++)
        {
            Vector2 tile = rangeTiles[i];
            // Range lists can repeat a tile; this check keeps each tile in tiles once.
            if (tiles.Contains(tile)) continue;
            // The tests run in order and the first that accepts the tile ends the check; a marked
            // tile is accepted even if all five tests reject it.
            if (IsTileCanAxeTwig(tile, location) ||
                IsTileCanAxeTree(tile, location) ||
                IsTileCanAxeStump(tile, location) ||
                IsTileCanAxeLog(tile, location) ||
                IsTileCanAxeTreeSeed(tile, location) ||
                _toggleTiles.Contains(tile))
            {
                tiles.Add(tile);
                if (Utility.withinRadiusOfPlayer((int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize, 1, Game1.player))
                {
                    near.Add(tile);
                }
            }
        }

        return near.Count > 0;
    }

    private bool IsTileCanAxeTwig(Vector2 tile, GameLocation location)
    {
        if (!_config.effectOnTwig) return false;
        //判断是否存在物体
        if (location.Objects.TryGetValue(tile, out var obj))
        {
            //判断物体存在时判断是否是小树枝
            if (obj.IsTwig()) return true;
        }

        return false;
    }

    private bool IsTileCanAxeTree(Vector2 tile, GameLocation location)
    {
        if (!_config.effectOnTree) return false;
        // Trees on the farm can be left out while trees elsewhere are still cut.
        if (location is Farm && _config.effectOnTreeIgnoreFarm) return false;

        if (location.terrainFeatures.TryGetValue(tile, out var tf))
        {
            if (tf is Tree tree)
            {
                //判断树木是否已经死亡
                if (tree.health.Value <= -99) return false;
                //判断树木是否已经被割胶
                if (tree.tapped.Value) return false;
                if (location is Town)
                {
                    //如果是城镇
                    switch (location.getTileIndexAt((int)tile.X, (int)tile.Y, "Paths"))
                    {
                        //防止砍掉码头处的树木
                        case 9 or 10 or 11: return false;
                        //防止砍掉广场处的花坛
                        case 34: return false;
                        default: break;
                    }
                }

                // Stage 0 is a seed and belongs to IsTileCanAxeTreeSeed instead, so the two tests
                // never accept the same tree.
                if (tree.growthStage.Value == 0) return false;
                if (_config.effectOnTreeOnlyMature)
                {
                    if (tree.growthStage.Value < Tree.treeStage) return false;
                }
                //判断树木是否是已经生长的树木
                return true;
            }
        }
        return false;
    }

    private bool IsTileCanAxeTreeSeed(Vector2 tile, GameLocation location)
    {
        if (!_config.effectOnTreeSeed) return false;

        if (location.terrainFeatures.TryGetValue(tile, out var tf))
        {
            if (tf is Tree tree)
            {
                //判断树木是否已经死亡
                if (tree.health.Value <= -99) return false;
                //判断树木是否已经被割胶
                if (tree.tapped.Value) return false;
                if (location is Town)
                {
                    //如果是城镇
                    switch (location.getTileIndexAt((int)tile.X, (int)tile.Y, "Paths"))
                    {
                        //防止砍掉码头处的树木
                        case 9 or 10 or 11: return false;
                        //防止砍掉广场处的花坛
                        case 34: return false;
                        default: break;
                    }
                }

                if (tree.growthStage.Value == 0)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool IsTileCanAxeStump(Vector2 tile, GameLocation location)
    {
        if (_currentAxe == null) return false;
        if (!_config.effectOnStump) return false;
        if (location is Town) return false;
        if (TryGetClump(tile, out var clump))
        {
            //是否是树桩
            if (clump.parentSheetIndex.Value == ResourceClump.stumpIndex)
            {
                // A stump needs an axe of upgrade level 1 or higher; a lower level leaves it
                // untouched.
                return _currentAxe.UpgradeLevel >= 1;
            }
        }

        return false;
    }

    private bool IsTileCanAxeLog(Vector2 tile, GameLocation location)
    {
        if (_currentAxe == null) return false;
        if (!_config.effectOnLog) return false;
        if (location is Town) return false;
        if (TryGetClump(tile, out var clump))
        {
            //是否是原木
            if (clump.parentSheetIndex.Value == ResourceClump.hollowLogIndex)
            {
                // A hollow log needs an axe of upgrade level 2 or higher.
                return _currentAxe.UpgradeLevel >= 2;
            }
        }

        return false;
    }

    /// <summary>
    /// Scans the player's current location, not a passed one, and returns the first clump whose
    /// area covers the tile.
    /// </summary>
    private bool TryGetClump(Vector2 tile, out ResourceClump resourceClump)
    {
        resourceClump = null;
        GameLocation location = Game1.player.currentLocation;
        foreach (ResourceClump clump in location.resourceClumps)
        {
            if (clump.occupiesTile((int)tile.X, (int)tile.Y))
            {
                resourceClump = clump;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Wider than the cutting tests: it accepts trees at any stage (tapped ones too), giant crops,
    /// living fruit trees, destroyable bushes, stumps, logs and twigs.
    /// </summary>
    private bool IsTileCanMark(Vector2 tile, GameLocation location)
    {
        if (!_config.usingMark) return false;
        if (_currentAxe == null) return false;

        int x = (int)tile.X;
        int y = (int)tile.Y;

        Rectangle boundingBox = new Rectangle(x * Game1.tileSize, y * Game1.tileSize, Game1.tileSize, Game1.tileSize);

        if (location.Map.RequireLayer("Buildings").Tiles[x, y] != null && location.Map.RequireLayer("Buildings").Tiles[x, y].TileIndexProperties.ContainsKey("TreeStump"))
        {
            //防止选中储物箱上的树桩
            return false;
        }

        // A terrain feature of another type does not end the check; the tile falls through to the
        // clump and object tests.
        if (location.terrainFeatures.TryGetValue(tile, out var tf))
        {
            if (tf is Tree tree)
            {
                //判断树木是否已经死亡
                if (tree.health.Value <= -99) return false;
                //判断是否是城镇
                if (location is Town)
                {
                    //如果是城镇
                    switch (location.getTileIndexAt((int)tile.X, (int)tile.Y, "Paths"))
                    {
                        //防止砍掉码头处的树木
                        case 9 or 10 or 11: return false;
                        //防止砍掉广场处的花坛
                        case 34: return false;
                        default: break;
                    }
                }
                return true;
            }
            else if (tf is GiantCrop)
            {
                //是否是巨型作物
                return true;
            }
            else if (tf is FruitTree fruitTree)
            {
                if (fruitTree.health.Value <= -99) return false;
                return true;
            }
        }
        else
        {
            //否则尝试查找大型地形
            for (int i = location.largeTerrainFeatures.Count - 1; i >= 0; i--)
            {
                var feature = location.largeTerrainFeatures[i];
                // The first intersecting bush, searched from the end of the list, decides the
                // answer; other features that intersect are passed over.
                if (feature.getBoundingBox().Intersects(boundingBox))
                {
                    if (feature is Bush bush)
                    {
                        //是否是茶树
                        if (bush.size.Value == Bush.greenTeaBush) return false;

                        //是否可被破坏的灌木
                        return bush.isDestroyable();
                    }
                }
            }
        }

        if (TryGetClump(tile, out var clump))
        {
            //是否是树桩
            if (clump.parentSheetIndex.Value == ResourceClump.stumpIndex)
            {
                return _currentAxe.UpgradeLevel >= 1;
            }
            //是否是原木
            if (clump.parentSheetIndex.Value == ResourceClump.hollowLogIndex)
            {
                return _currentAxe.UpgradeLevel >= 2;
            }
        }

        if (location.Objects.TryGetValue(tile, out var obj))
        {
            //判断物体是否是小树枝
            if (obj.IsTwig())
            {
                return true;
            }
        }




        return false;
    }

    //斧头动作
    private void DoAxe(List<Vector2> tiles)
    {
        if (_fakeAxe == null)
        {
            _fakeAxe = new();
        }



        // Counts swings already used from the efficiency budget, starting with any targets under
        // the real swing.
        int damageDontAddCount = 0;
        // Tiles equal to this spot are taken by the real swing, so the hidden axe skips them.
        Vector2 toolLocation = StardewUtility.GetFarmerToolLocation(Game1.player);

        bool enableEfficient = true;
        _fakeAxe.UpgradeLevel = Game1.player.CurrentTool.UpgradeLevel;
        var axe = Game1.player.CurrentTool as Axe;

        // Sets the hidden axe's private lastUser field to the player before any swing of this
        // batch runs.
        ThisMod.instance.Helper.Reflection.GetField<Farmer>(_fakeAxe, "lastUser").SetValue(Game1.player);

        GameLocation location = Game1.player.currentLocation;

        List<Vector2> swingTiles = new List<Vector2>();

        for (int i = 0; i < tiles.Count; i++)
        {
            var tile = tiles[i];
            if (tile != toolLocation)
            {
                swingTiles.Add(tile);
            }
            else
            {
                damageDontAddCount += 1;
            }
        }
        if (damageDontAddCount > 0)
        {
            // When the real swing already hit a target, no extra swing gets the efficient flag.
            enableEfficient = false;
        }

        while (swingTiles.Count > 0)
        {
            // With efficiency 3 and one target under the real swing, the count starts at 1 and two
            // extra swings are scheduled before this returns.
            if (damageDontAddCount >= GetEfficiency(axe)) return;
            //设置效率
            if (enableEfficient)
            {
                // Only the first extra swing of a batch can be flagged efficient.
                _fakeAxe.IsEfficient = true;
                enableEfficient = false;
            }
            else
            {
                _fakeAxe.IsEfficient = false;
                // Stamina is checked again before every extra swing that costs stamina. A batch
                // stops partway once stamina falls below the reserve, so the reserve holds even
                // across many tiles.
                var current = Game1.player.Stamina;
                var max = Game1.player.MaxStamina;
                var pct = current / max * 100;
                if (pct < _config.retainStamina) return;
            }

            // Tiles are taken in random order, so with fewer swings than tiles which ones are hit
            // varies.
            Vector2 tile = swingTiles.GetRandomOneAndRemove();
            // The delay is 10 ms times the tiles still left, so swings scheduled later in the loop
            // are given shorter delays.
            DelayedAction.functionAfterDelay(() =>
            {
                _fakeAxe.DoFunction(location, (int)tile.X * Game1.tileSize, (int)tile.Y * Game1.tileSize, 1, Game1.player);
            }, swingTiles.Count * 10);

            damageDontAddCount += 1;
        }
    }

    /// <summary>
    /// Static so it needs no instance; it reads only the local player's current tool.
    /// </summary>
    public static bool TryGetCurrentAxe(out Axe axe)
    {
        Farmer farmer = Game1.player;
        if (farmer.CurrentTool is Axe currentAxe)
        {
            axe = currentAxe;
            return true;
        }
        axe = null;
        return false;
    }


    /// <summary>
    /// Any damage to the farmer restarts the auto-switch cooldown.
    /// </summary>
    private void OnFarmerTakeDamage(EventArgsFarmerTakeDamage e)
    {
        _startSwitchCDTime = Time.time;
    }

    private void OnEnemyTakeDamage(EventArgsMonsterDamage e)
    {
        // Only hits dealt by the local player restart the cooldown.
        if (e.farmer == Game1.player)
        {
            _startSwitchCDTime = Time.time;
        }
    }

    private void OnUpdateTicked(object sender, UpdateTickedEventArgs e)
    {
        if (!_config.enable) return;
        if (Game1.activeClickableMenu != null) return;
        // Tracks the player's location each tick while the feature is on and no menu is open.
        if (Game1.player.currentLocation != _currentLocation)
        {
            _currentLocation = Game1.player.currentLocation;
        }
        if (!Game1.player.CanMove) return;
        // The result only decides whether to return early, and nothing follows either way.
        if (!DialogueEvent.Update())
        {
            return;
        }
    }
}
