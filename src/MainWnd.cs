/*
 * Drives the add-on from Unity messages: settings load at Start and are saved on quit, each loaded
 * level sets up the new events, the models and the speed, and every frame updates the settings'
 * time.
 */
using UnityEngine;

namespace XiakeEx
{
    /// <summary>
    /// 主入口：游戏把它挂到 GameObject 上，由 Unity 的消息驱动设置、事件和速度
    /// </summary>
    public class MainWnd : MonoBehaviour
    {
        public static CfgParam s_CfgParam = new CfgParam();

        void Start()
        {
            s_CfgParam.Load();
        }

        void OnLevelWasLoaded(int nLevel)
        {
            GameEngine.InitNewEvents();
            GameEngine.CreateModel(true);
            s_CfgParam.UpdateSpeed();
        }

        void Update()
        {
            s_CfgParam.UpdateTime();
        }

        void OnApplicationQuit()
        {
            s_CfgParam.Save();
        }
    }
}
