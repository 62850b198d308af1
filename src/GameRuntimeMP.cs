/*
 * Static holder for multiplayer match state shared across scenes: the login and scene-initialize
 * messages, game-over results and rewards, the entry time used for the countdown, and the witness
 * and team flags that InGameSceneMP and PlayerControllerMP branch on.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using GameMessages;

public class GameRuntimeMP
{
    public static RpcSceneInitialize SceneInitialize;
    public static CmdLogin GameLogin;
    public static RpcGameOverRanks GameOverRanks;
    public static RpcGameOverSelfRank GameOverSelfRank;
    public static RpcGameOver GameOver;
    public static HttpResponseGameRewards GameRewards;
    public static HttpResponseExchangeRewards GuideRewards;
    public static DateTime EnterGameTime;
    public static int GuideID;
    public static string PlayerName;

    public static Dictionary<int, int> AreaPings = new Dictionary<int, int>();

    public static bool LoadFromLoading;
    public static bool WitnessMode;
    public static bool TeamMode;
    public static bool IsDevelopment;

    public static bool IsNoticeShowed;
    public static bool[] NewFansNotificationState;
}
