// Plays Unity's part: starts Init, then makes a game button's call for each line.
using System;
using ETModel;

await new Init().Start();
var process = Game.Scene.GetComponent<GameProcessComponent>();
string line;
while ((line = Console.ReadLine()) != null)
{
    // Split with a limit of 2 keeps everything after the first space as one argument, so "win
    // {"starCount":2}" yields the command "win" and the whole JSON text.
    var words = line.Trim().Split(' ', 2);
    switch (words[0])
    {
        case "start":
            await process.StartGame();
            break;
        case "win":
        case "lose":
            if (words.Length > 1)
            {
                // The optional JSON replaces the player's run data before the result is reported,
                // so that result is worked out from these values.
                Game.UnitComponent.GetEntity<PlayerEt>().playerUnitDt = JsonHelper.FromJson<PlayerUnitData>(words[1]);
            }
            await process.GameWinOrLose(words[0] == "win");
            break;
        case "end":
            await process.GameEnd();
            break;
        case "retry":
            await process.GameEnd(false);
            break;
        default:
            Console.WriteLine("usage: start | win {json} | lose {json} | end | retry");
            break;
    }
}
