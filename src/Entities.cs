/*
 * Defines the data the game stores and passes around: JSON config rows read by ConfigComponent,
 * saved progress in PlayerData, per-run results in PlayerUnitData, and the entity and window
 * classes registered with UnitComponent and UIComponent. PlayerEt gathers the saved data, the
 * current run, configs and level statistics in one entity, and reports those statistics to
 * analytics. PlayerUnitEt and EndGamePanel reach that PlayerEt through Game.UnitComponent, so it
 * has to be registered before they run.
 */
using ETModel.Common;
using UnityEngine;

namespace ETModel
{
    /// <summary>
    /// Every config row carries an Id read from its JSON line, and ConfigComponent caches all rows
    /// as IConfig.
    /// </summary>
    public interface IConfig
    {
        int Id { get; }
    }

    public class LevelConfig : IConfig
    {
        public int Id { get; set; }
    }

    public class CommonConfig : IConfig
    {
        public int Id { get; set; }
        public int highestLevel;
        public int highestLevelLowRnd;
    }

    public class LevelEventStats : IConfig
    {
        public int Id { get; set; }
        public int level;
        public float timeStart;
        public float timeEnd;
        public int timesTried;
    }

    public class PlayerData
    {
        /// <summary>
        /// levelThis starts at 1, so a player with no save begins at level 1.
        /// </summary>
        public int levelThis = 1;
        public int levelLast;
        public int levelHighest;
        public float totalTravelDis;
        public int highestComboCount;
        public int highestEnegyCollect;
    }

    public class PlayerUnitData
    {
        public int starCount;
        public float endPosYCoord;
        public int levelScore;
        public int propCount;
        public int maxComboCount;
        public int enegyCollect;
    }

    public class PlayerEt : EtComponent
    {
        public PlayerData playerDt;
        public PlayerUnitData playerUnitDt;
        public CommonConfig commonCfg;
        public LevelConfig levelCfg;
        public LevelEventStats lastlevelEventStats;
        /// <summary>
        /// Only this level's stats object is created up front. The other references stay null until
        /// they are assigned.
        /// </summary>
        public LevelEventStats thislevelEventStats = new LevelEventStats();

        public void LogLevelStatsEvent(EGameEnd result)
        {
            var stats = thislevelEventStats;
            // The duration is the difference of two real-time readings, for example timeStart 12.5
            // and timeEnd 47.0 give a time_taken of 34.5 seconds.
            stats.timeEnd = Time.realtimeSinceStartup;
            Game.Scene.GetComponent<FaceBookComponent>().LogAppEvent("level_stats", null, new (string, object)[]
            {
                ("fb_level", stats.level), ("result", result), ("times_tried", stats.timesTried), ("time_taken", stats.timeEnd - stats.timeStart)
            });
        }
    }

    public class PlayerUnitEt : EtComponent
    {
        public Transform hinge => gameObject.transform;

        public void OnGameStart()
        {
            // The out-style GetEntity returns false when no PlayerEt is registered or the
            // registered one is disposed, and in that case the run data is not reset.
            if (Game.UnitComponent.GetEntity<PlayerEt>(out var player))
            {
                player.playerUnitDt = new PlayerUnitData();
            }
            gameObject.SetActive(true);
        }

        /// <summary>
        /// The unit is only hidden, not disposed, so OnGameStart can show it again.
        /// </summary>
        public void OnGameLose() => gameObject.SetActive(false);
    }

    public class TargetFollowEt : EtComponent
    {
        public Transform target;
    }

    public class DiedAreaEt : EtComponent
    {
    }

    public class StartGamePanel : EtComponent
    {
        /// <summary>
        /// Removing the window disposes its wrapper and, through it, this panel.
        /// </summary>
        public void RemoveSelf() => Game.Scene.GetComponent<UIComponent>().Remove<StartGamePanel>();
    }

    public class PlayerDataPanel : EtComponent
    {
    }

    public class LevelDataPanel : EtComponent
    {
    }

    public class InputPanel : EtComponent
    {
    }

    public class BackPanel : EtComponent
    {
    }

    public class EndGamePanel : EtComponent
    {
        public UniTask OnWin()
        {
            var player = Game.UnitComponent.GetEntity<PlayerEt>();
            // Throws NullReferenceException if no PlayerEt is registered or its playerDt or
            // playerUnitDt is unset.
            Log.DebugRed($"Level {player.playerDt.levelLast} cleared: {player.playerUnitDt.starCount} stars");
            return UniTask.CompletedTask;
        }

        public UniTask OnLose()
        {
            Log.Warning($"Level {Game.UnitComponent.GetEntity<PlayerEt>().playerDt.levelLast} failed");
            return UniTask.CompletedTask;
        }
    }
}
