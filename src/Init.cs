/*
 * Boots the game: registers every service on the shared Game.Scene, builds the player entity from
 * saved progress and the first CommonConfig row, spawns the camera, then has GameProcessComponent
 * load the map and show the main menu. The services go in before the player entity, because
 * building it reads LocalSaveComponent and ConfigComponent. Running Start again replaces each
 * service and entity by type.
 */
using UnityEngine;
using ETModel.Common;

namespace ETModel
{
    public class Init : MonoBehaviour
    {
        public async UniTask Start()
        {
            Game.Scene.AddComponent<AAComponent>();
            Game.Scene.AddComponent<UIComponent>();
            Game.Scene.AddComponent<UnitComponent>();
            Game.Scene.AddComponent<ConfigComponent>();
            Game.Scene.AddComponent<AudioComponent>();
            Game.Scene.AddComponent<DelegateComponent>();
            Game.Scene.AddComponent<LocalSaveComponent>();
            Game.Scene.AddComponent<FaceBookComponent>();
            var process = Game.Scene.AddComponent<GameProcessComponent>();

            Game.UnitComponent.AddEntity(new PlayerEt
            {
                playerDt = Game.SaveComponent.LoadData<PlayerData>(),
                commonCfg = Game.Scene.GetComponent<ConfigComponent>().GetOne<CommonConfig>()
            });
            var camera = await Game.AAComponent.InstantiateDontDestroy("MainCamera").ToEtTask();
            Game.UnitComponent.AddEntity(ComponentFactory.Create<TargetFollowEt, GameObject>(camera, false));

            await process.LoadSceneMap();
            await process.GotoMainMenu();
        }
    }
}
