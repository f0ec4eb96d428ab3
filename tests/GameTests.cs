/*
 * Drives the whole game through GameProcessComponent the way the example program does, checking
 * saved progress, open windows, units and audio after each step. Each test writes a PlayerData
 * save holding the chosen level, then reruns Init, which puts fresh services on the static
 * Game.Scene in place of the previous test's. PlayerPrefs are one static in-memory store, so star
 * counts written in one test remain for later ones.
 */
using System.Threading.Tasks;
using ETModel;
using UnityEngine;
using Xunit;

public class GameTests
{
    private static UIComponent UI => Game.Scene.GetComponent<UIComponent>();
    private static PlayerEt Player => Game.UnitComponent.GetEntity<PlayerEt>();
    private static PlayerUnitEt Unit => Game.UnitComponent.GetEntity<PlayerUnitEt>();
    /// <summary>
    /// Reads the copy LocalSaveComponent stored under the type name, so assertions see what was
    /// persisted rather than the live PlayerEt.
    /// </summary>
    private static PlayerData Saved => JsonHelper.FromJson<PlayerData>(PlayerPrefs.GetString(nameof(PlayerData)));

    private static async Task<GameProcessComponent> StartAt(int level)
    {
        // Saving before Init means Init's LoadData picks up this level as levelThis.
        PlayerPrefs.SetString(nameof(PlayerData), JsonHelper.ToJson(new PlayerData { levelThis = level }));
        await new Init().Start();
        return Game.Scene.GetComponent<GameProcessComponent>();
    }

    [Fact]
    public async Task StartOpensTheMainMenu()
    {
        var process = await StartAt(1);
        Assert.Equal(EGameProcess.MainMenu, process.gameProcess);
        Assert.Equal("UI_StartGamePanel", UI.Get<StartGamePanel>().gameObject.name);
        Assert.Same(Unit.hinge, Game.UnitComponent.GetEntity<TargetFollowEt>().target);
        Assert.True(Game.Scene.GetComponent<AudioComponent>().TryGetAudioSource("MusicMenuBg", out var music) && music.isPlaying);
    }

    [Fact]
    public async Task StartGameFromTheMenuThenRetry()
    {
        var process = await StartAt(2);
        var unit = Unit;
        await process.StartGame();
        Assert.Null(UI.Get<StartGamePanel>());
        // The unit shown in the menu is the one used in the first game. After a GameEnd(false) and
        // a new start, the test expects a different unit, with the camera following its hinge.
        Assert.Same(unit, Unit);
        Assert.NotNull(Game.UnitComponent.GetEntity<DiedAreaEt>());
        // Expects level config 2, a first try and zero stars at the start of the run.
        Assert.Equal((2, 1, 0), (Player.levelCfg.Id, Player.thislevelEventStats.timesTried, Player.playerUnitDt.starCount));
        Assert.Equal(EGameProcess.Game, process.gameProcess);

        await process.GameEnd(false);
        await process.StartGame();
        Assert.Equal(2, Player.thislevelEventStats.timesTried);
        Assert.NotSame(unit, Unit);
        Assert.Same(Unit.hinge, Game.UnitComponent.GetEntity<TargetFollowEt>().target);
    }

    [Fact]
    public async Task PastTheLastLevelAConfiguredOneIsPlayed()
    {
        var process = await StartAt(9);
        await process.StartGame();
        // Level 9 is expected to map to a level with Id 2 or 3, which depends on the config files
        // under Config.
        Assert.InRange(Player.levelCfg.Id, 2, 3);
    }

    [Fact]
    public async Task WinMovesOnAndKeepsTheBestStars()
    {
        var process = await StartAt(1);
        PlayerPrefs.SetInt("sCount_1", 1);
        PlayerPrefs.SetInt("sCount_2", 3);
        await process.StartGame();
        // These values feed the saved totals checked below: maxComboCount 5 becomes
        // highestComboCount 5, and endPosYCoord -3.2 leads to a totalTravelDis of 32.
        Player.playerUnitDt = new PlayerUnitData { starCount = 2, endPosYCoord = -3.2f, maxComboCount = 5 };
        await process.GameWinOrLose(true);
        // A loss right after the win is expected to leave the saved levelThis and levelHighest at
        // 2.
        await process.GameWinOrLose(false);
        Assert.Equal((1, 2, 2, 5), (Saved.levelLast, Saved.levelThis, Saved.levelHighest, Saved.highestComboCount));
        Assert.Equal(32, Saved.totalTravelDis, 3);
        // Level 1 had 1 star stored and the run earned 2, so 2 is kept. Later, level 2 has 3
        // stored and a 2-star win still leaves 3.
        Assert.Equal(2, PlayerPrefs.GetInt("sCount_1"));
        Assert.Null(UI.Get<InputPanel>());
        Assert.Equal("UI_EndGamePanelWin", UI.Get<EndGamePanel>().gameObject.name);

        await process.GameEnd();
        await process.StartGame();
        Player.playerUnitDt.starCount = 2;
        await process.GameWinOrLose(true);
        Assert.Equal(3, PlayerPrefs.GetInt("sCount_2"));
    }

    [Fact]
    public async Task LoseKeepsTheLevel()
    {
        var process = await StartAt(2);
        await process.StartGame();
        Player.playerUnitDt = new PlayerUnitData { levelScore = 7, propCount = 1 };
        await process.GameWinOrLose(false);
        Assert.Equal((2, 2), (Saved.levelLast, Saved.levelThis));
        Assert.False(Unit.gameObject.activeSelf);
        // A loss opens the "UI_EndGamePaneLose" prefab and hides the unit.
        Assert.Equal("UI_EndGamePaneLose", UI.Get<EndGamePanel>().gameObject.name);
    }

    [Fact]
    public async Task GameEndReturnsToTheMenu()
    {
        var process = await StartAt(1);
        await process.StartGame();
        var unit = Unit;
        var fired = "";
        Game.DelegateComponent.AddAction("OnBeforeGameEnd", () => fired += "end ");
        Game.DelegateComponent.AddAction("OnGotoMenu", () => fired += "menu");
        await process.GameEnd();
        // Expects the OnBeforeGameEnd handlers to fire before the OnGotoMenu ones.
        Assert.Equal("end menu", fired);
        Assert.Null(UI.Get<PlayerDataPanel>());
        Assert.Null(Game.UnitComponent.GetEntity<DiedAreaEt>());
        // Uses the implicit bool: the old unit is disposed and a new live one is registered.
        Assert.False(unit);
        Assert.True(Unit);
        Assert.Equal(EGameProcess.MainMenu, process.gameProcess);
        await process.StartGame();
        Assert.True(Game.Scene.GetComponent<AudioComponent>().TryGetAudioSource("MusicBg", out var music) && music.isPlaying);
    }
}
