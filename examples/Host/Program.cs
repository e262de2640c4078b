// The host example: plays the game's part. It builds the world, starts the add-on, loads a scene,
// runs a frame, then runs each command given: "Name:arg:arg" calls GameEngine's public static
// method of that name; Battle, Hover:list:index[:0], Click:x:y:z and Quit are the game's own events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Heluo.Wulin;
using UnityEngine;

namespace XiakeEx.Host
{
    public static class Program
    {
        /// <summary>
        /// Each argument is one command, run in order, and a frame follows every command so Update
        /// handlers react to it before the next one.
        /// </summary>
        public static void Main(string[] args)
        {
            World.Start(AppContext.BaseDirectory);
            foreach (string sCmd in args)
            {
                Console.WriteLine("> " + sCmd);
                // Parts split on every colon, so "Hover:Neigong:1:0" gives the name "Hover" and
                // the arguments "Neigong", "1" and "0"; an argument cannot itself hold a colon.
                Run(sCmd.Split(':'));
                World.Frame();
            }
        }

        static void Run(string[] a)
        {
            switch (a[0])
            {
                case "Battle":
                    World.EnterBattle();
                    return;
                case "Hover":
                    // The cursor enters unless a fourth part is exactly "0": "Hover:Martial:2"
                    // enters slot 2, and "Hover:Martial:2:0" leaves it.
                    World.Hover(a[1], int.Parse(a[2]), a.Length < 4 || a[3] != "0");
                    return;
                case "Click":
                    GameEngine.GetPlayerFSM().MoveTo(new Vector3(float.Parse(a[1]), float.Parse(a[2]), float.Parse(a[3])));
                    return;
                case "Quit":
                    World.s_MainWnd.SendMessage("OnApplicationQuit");
                    return;
            }
            foreach (MethodInfo mi in typeof(GameEngine).GetMethods(BindingFlags.Public | BindingFlags.Static))
            {
                ParameterInfo[] aParam = mi.GetParameters();
                // Overloads are tried in the order GetMethods returns them, and the first that
                // converts is invoked. One with fewer parameters than given arguments is skipped.
                if (mi.Name != a[0] || aParam.Length < a.Length - 1) continue;
                object[] aArg = new object[aParam.Length];
                try
                {
                    for (int i = 0; i < aParam.Length; i++)
                    {
                        // A missing argument takes the parameter's default, which reflection gives
                        // as DBNull.Value when there is none; such a call is skipped below.
                        aArg[i] = i + 1 < a.Length ? Convert.ChangeType(a[i + 1], aParam[i].ParameterType) : aParam[i].DefaultValue;
                    }
                }
                catch (FormatException)
                {
                    // Text that does not parse moves on to the next overload; other errors from
                    // the conversion leave Run.
                    continue;
                }
                if (Array.IndexOf(aArg, DBNull.Value) >= 0) continue;
                object result = mi.Invoke(null, aArg);
                if (mi.ReturnType != typeof(void)) Console.WriteLine(a[0] + " = " + Describe(result));
                return;
            }
            Console.WriteLine("Unknown command: " + a[0]);
        }

        /// <summary>
        /// Quests print by name and characters by NPC name. Lists, arrays included, print in
        /// brackets with each item described the same way, and any other value goes through
        /// Convert.ToString, so null prints as empty.
        /// </summary>
        static string Describe(object obj)
        {
            if (obj is QuestNode) return ((QuestNode)obj).m_strQuestName;
            if (obj is CharacterData) return ((CharacterData)obj)._NpcDataNode.m_strNpcName;
            if (!(obj is IList)) return Convert.ToString(obj);
            List<string> ls = new List<string>();
            foreach (object item in (IList)obj) ls.Add(Describe(item));
            return "[" + string.Join(", ", ls) + "]";
        }
    }
}
