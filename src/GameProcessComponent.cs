/*
 * Drives the game's flow between main menu, a running level and its end. StartGame closes the
 * start panel and reuses the player unit if one exists, otherwise loads the map scene and creates
 * one. It then spawns the died area, chooses the level config, resets the per-level stats,
 * switches music and opens the in-game panels. GameWinOrLose records the result, saves player data
 * and shows the end panel. GameEnd tears down the in-game panels and entities and, by default,
 * reloads the map and calls GotoMainMenu, which builds a fresh player unit and menu music. The
 * gameProcess field tracks the phase and lets GameWinOrLose run only once per level.
 */
using System;
using UnityEngine;
using UnityEngine.ResourceManagement.ResourceProviders;
using ETModel.Common;
using System.Linq;
using UniRx.Async;
using UnityEngine.Localization.Settings;

namespace ETModel
{
    /// <summary>
    /// 游戏流程组件
    /// </summary>
    public class GameProcessComponent : EtComponent
    {
        /// <summary>
        /// Set to Game by StartGame, MainMenu by GotoMainMenu and End by GameWinOrLose; GameEnd
        /// leaves it unchanged.
        /// </summary>
        public EGameProcess gameProcess;

        public GameProcessComponent()
        {
            // Stays None until the first phase change.
            gameProcess = EGameProcess.None;
        }

        //进入Map场景并加载所需组件
        public async UniTask StartGame()
        {
            //时间恢复
            Time.timeScale = 1;

            //关闭界面
            var uiComp=Game.Scene.GetComponent<UIComponent>();
            var target = uiComp.Get<StartGamePanel>();
            // The null-conditional calls let this step pass when the start panel is not open.
            target?.GetComponent<StartGamePanel>()?.RemoveSelf();

            //创建游戏组件
            var playerUnit = Game.Scene.GetComponent<UnitComponent>().GetEntity<PlayerUnitEt>();
            var player= Game.Scene.GetComponent<UnitComponent>().GetEntity<PlayerEt>();
            // A unit left by GotoMainMenu is reused as is; the map scene is loaded and a unit
            // created only when none is registered.
            if (playerUnit != null)
            {
                playerUnit.OnGameStart();
            }
            else
            {
                //加载Map场景
                await Game.AAComponent.LoadScene("Scene_Map").ToEtTask();

                //初始化控制单元
                playerUnit = ComponentFactory.Create<PlayerUnitEt, GameObject>(await Game.AAComponent.InstantiateDontDestroy("PlayerUnit").ToEtTask(), false);
                Game.Scene.GetComponent<UnitComponent>().AddEntity<PlayerUnitEt>(playerUnit);
                playerUnit.OnGameStart();

                // Points the follow entity at the new unit's hinge; GameWinOrLose and GameEnd
                // clear this target again.
                Game.UnitComponent.GetEntity<TargetFollowEt>().target = playerUnit.hinge;
            }

            // A new died area is created on every start; GameEnd removes it.
            var died= ComponentFactory.Create<DiedAreaEt, GameObject>(await Game.AAComponent.InstantiateDontDestroy("DiedArea").ToEtTask(), false);
            Game.UnitComponent.AddEntity<DiedAreaEt>(died);

            if (player)
            {
                //设置关卡
                if (player.commonCfg.highestLevel >= player.playerDt.levelThis)
                    player.levelCfg = (LevelConfig)Game.Scene.GetComponent<ConfigComponent>().GetAll<LevelConfig>().First(x => x.Id == player.playerDt.levelThis);
                else
                {
                    // Runs when levelThis is beyond highestLevel, so a random configured level is
                    // replayed. The integer Range excludes its maximum, so the +1 makes
                    // highestLevel reachable: with low 20 and highest 30, any of 20..30 can be
                    // chosen.
                    var rnd = UnityEngine.Random.Range(player.commonCfg.highestLevelLowRnd, player.commonCfg.highestLevel + 1);
                    player.levelCfg = (LevelConfig)Game.Scene.GetComponent<ConfigComponent>().GetAll<LevelConfig>().First(x => x.Id == rnd);
                }

                // The old stats are kept so the attempt count below can carry over.
                player.lastlevelEventStats = player.thislevelEventStats;
                player.thislevelEventStats = JsonHelper.Clone<LevelEventStats>(Game.Scene.GetComponent<ConfigComponent>()?.GetOne<LevelEventStats>());
                player.thislevelEventStats.level = player.playerDt.levelThis;
                // Start and end both get the same real time, so the recorded duration is zero
                // until the end time is updated.
                player.thislevelEventStats.timeStart = Time.realtimeSinceStartup;
                player.thislevelEventStats.timeEnd = Time.realtimeSinceStartup;

                if (player.lastlevelEventStats.level == player.playerDt.levelThis)
                {
                    // Replaying the same level keeps counting: last stats for level 5 with 2 tries
                    // give 3. Any other level restarts the count at 1.
                    player.thislevelEventStats.timesTried = player.lastlevelEventStats.timesTried + 1;
                }
                else
                    player.thislevelEventStats.timesTried = 1;

            }

            // Game music starts and menu music is paused if its source exists. GotoMainMenu does
            // the reverse.
            Game.Scene.GetComponent<AudioComponent>().TryPlay("MusicBg", false, 1, 0.3f);
            if (Game.Scene.GetComponent<AudioComponent>().TryGetAudioSource("MusicMenuBg",out var audio))
            {
                audio.Pause();
            }

            //开启游戏界面
            await uiComp.Create<PlayerDataPanel>(EWindowLayer.Top);
            await uiComp.Create<LevelDataPanel>(EWindowLayer.Top);
            await uiComp.Create<InputPanel>(EWindowLayer.Low);

            // The event fires while gameProcess still holds the previous phase; it becomes Game
            // only on the next line.
            Game.DelegateComponent.FireAction("OnGameStart");
            gameProcess = EGameProcess.Game;
            Log.DebugRed($" EGameProcess.Game");

            if (Game.Scene.GetComponent<FaceBookComponent>(out var fbc))
            {
                // Reports the level being started as the fb_level parameter.
                fbc.LogAppEvent("fb_mobile_level_start", null, new (string, object)[] { ("fb_level", player.playerDt.levelThis) });

            }
        }

        /// <summary>
        /// Used by GameEnd before GotoMainMenu so the menu is built on a freshly loaded map scene.
        /// </summary>
        public async UniTask LoadSceneMap()
        {
            //加载Map场景
            await Game.AAComponent.LoadScene("Scene_Map").ToEtTask();
        }
        //返回上主目录
        public async UniTask GotoMainMenu()
        {
            // Undoes any pause that set the time scale to zero.
            Time.timeScale = 1;

            gameProcess = EGameProcess.MainMenu;

            var uiComp = Game.Scene.GetComponent<UIComponent>();
            //加载菜单界面
            await uiComp.Create<StartGamePanel>(EWindowLayer.Top);

            //加载主菜单界面需要的组件
            var playerUnit = ComponentFactory.Create<PlayerUnitEt, GameObject>(await Game.AAComponent.InstantiateDontDestroy("PlayerUnit").ToEtTask(), false);
            // A new player unit is always created here; GameEnd removes the previous one before
            // calling this.
            Game.Scene.GetComponent<UnitComponent>().AddEntity<PlayerUnitEt>(playerUnit);
            Game.UnitComponent.GetEntity<TargetFollowEt>().target = playerUnit.hinge;

            Game.Scene.GetComponent<AudioComponent>().TryPlay("MusicMenuBg",true,1,0.6f);

            if (Game.Scene.GetComponent<AudioComponent>().TryGetAudioSource("MusicBg", out var audio))
            {
                audio.Pause();
            }

            Game.DelegateComponent.FireAction("OnGotoMenu");
            Log.DebugRed($" EGameProcess.MainMenu");
        }
        //游戏失败或胜利
        public async UniTask GameWinOrLose(bool isWin)
        {
            // Later win or lose triggers are ignored until StartGame sets the phase back to Game.
            if (gameProcess == EGameProcess.End) return;

            gameProcess = EGameProcess.End;

            var uicomp=Game.Scene.GetComponent<UIComponent>();
            PlayerEt pl = Game.UnitComponent.GetEntity<PlayerEt>();

            await uicomp.Remove<BackPanel>();
            await uicomp.Remove<PlayerDataPanel>();
            await uicomp.Remove<LevelDataPanel>();
            await uicomp.Remove<InputPanel>();


            //相机跟随取消
            Game.UnitComponent.GetEntity<TargetFollowEt>().target = null;

            //角色数据保存
            Game.Scene.GetComponent<LocalSaveComponent>().SaveData<PlayerData>(pl.playerDt);
            // PlayerData was saved just above, before the result updates; it is saved again at the
            // end of the method with them.
            if (isWin)
            {
                Game.DelegateComponent.FireAction("OnGameWin");

                //Facebook
                if (Game.Scene.GetComponent<FaceBookComponent>(out _))
                {
                    pl.LogLevelStatsEvent(EGameEnd.胜利);
                }


                Game.Scene.GetComponent<AudioComponent>()?.TryPlay("GameWin",true,1,0.5f);
                //背景音乐关闭
                if (Game.Scene.GetComponent<AudioComponent>().TryGetAudioSource("MusicBg", out var audio))
                {
                    audio.Stop();
                }

                //本地星星数
                if (Game.Scene.GetComponent<LocalSaveComponent>(out var saveComponent))
                {
                    // Best stars per level are stored under sCount_<level> and overwritten only by
                    // a higher count: saved 2, earned 3 stores 3.
                    var hisStarCount = saveComponent.LoadInt($"sCount_{pl.playerDt.levelThis}");
                    var thisStarCount = pl.playerUnitDt.starCount;
                    if (thisStarCount > hisStarCount)
                    {//保存星星
                        saveComponent.SaveInt($"sCount_{pl.playerDt.levelThis}", thisStarCount);
                    }
                }

                // Adds the absolute end height times 10, so an end Y of -12.5 adds 125; then the
                // level advances.
                pl.playerDt.totalTravelDis += Mathf.Abs(pl.playerUnitDt.endPosYCoord*10);
                pl.playerDt.levelLast = pl.playerDt.levelThis;
                pl.playerDt.levelThis++;

                //过关UI弹出 增量加
                var ep= await uicomp.Create<EndGamePanel>(EWindowLayer.Top, "UI_EndGamePanelWin");
                // The panel's win routine is started without waiting for it to finish.
                ep.GetComponent<EndGamePanel>().OnWin().Coroutine();

            }
            else
            {
                //Facebook
                if (Game.Scene.GetComponent<FaceBookComponent>(out _))
                {
                    pl.LogLevelStatsEvent(EGameEnd.能量耗尽失败);
                }

                if (Game.UnitComponent.GetEntity<PlayerUnitEt>(out var plunit))
                {
                    plunit.OnGameLose();
                }

                // Stars are levelScore divided by propCount, floored and capped at 14. The percent
                // is floor(min(30, 5 + 25·sqrt(stars/14))): score 63 with 9 props gives 7 stars,
                // sqrt(0.5)≈0.707, 5+17.7=22.7, so 22. Both values are only logged.
                var stars =Mathf.FloorToInt( (float)pl.playerUnitDt.levelScore / pl.playerUnitDt.propCount);
                stars = Mathf.Min(14, stars);
                var percent = Mathf.FloorToInt(Mathf.Min(30, 5 + 25 * Mathf.Sqrt(stars / 14.0f)));
                Log.Error($"{stars} : ☆-☆-☆ ：超越了{percent }%的玩家");

                Game.Scene.GetComponent<AudioComponent>()?.TryPlay("GameLose", true, 1, 1);
                Log.Warning("游戏失败");

                // On a loss levelThis is not advanced, so the same level is played next.
                pl.playerDt.levelLast = pl.playerDt.levelThis;
                var epl = await uicomp.Create<EndGamePanel>(EWindowLayer.Top, "UI_EndGamePaneLose");
                epl.GetComponent<EndGamePanel>().OnLose().Coroutine();

            }

            //最大连击数与能量球数量
            pl.playerDt.levelHighest = Mathf.Max(pl.playerDt.levelHighest, pl.playerDt.levelThis);

            // Best combo and energy counts only ever rise. The levelHighest update above runs
            // after a win has already incremented levelThis.
            pl.playerDt.highestComboCount = Mathf.Max(pl.playerDt.highestComboCount, pl.playerUnitDt.maxComboCount);
            pl.playerDt.highestEnegyCollect = Mathf.Max(pl.playerDt.highestEnegyCollect, pl.playerUnitDt.enegyCollect);

            //保存PlayerData
            Game.SaveComponent.SaveData<PlayerData>(pl.playerDt);

            Log.DebugRed($" EGameProcess.WInOrLose");
        }

        //游戏结束
        public async UniTask GameEnd(bool gotoMenu=true)
        {
            Time.timeScale = 1;

            // Fired before any panel or entity is removed.
            Game.DelegateComponent.FireAction("OnBeforeGameEnd");

            //关闭界面
            var uicomp = Game.Scene.GetComponent<UIComponent>();
            await uicomp.Remove<BackPanel>();
            await uicomp.Remove<PlayerDataPanel>();
            await uicomp.Remove<LevelDataPanel>();
            await uicomp.Remove<InputPanel>();


            //相机跟随取消
            Game.UnitComponent.GetEntity<TargetFollowEt>().target = null;

            //释放游戏对象
            Game.UnitComponent.RemoveEntity<DiedAreaEt>();
            // GotoMainMenu creates the replacement unit; with gotoMenu false, the next StartGame
            // finds no unit, so it reloads the map and creates one.
            Game.UnitComponent.RemoveEntity<PlayerUnitEt>();

            Log.DebugRed($" EGameProcess.GameEnd ");
            if (gotoMenu)
            {
                await LoadSceneMap();
                await GotoMainMenu();
            }
        }

    }
}
