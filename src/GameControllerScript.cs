/*
 * On a low-memory message it logs, unloads assets nothing references, then forces a garbage
 * collection.
 */
using UnityEngine;
using System;

/// <summary>
/// ゲームの全体管理
/// </summary>
public class GameControllerScript : MonoBehaviour
{
	void MemoryWarning(string msg)
	{
		Utility.LOG("Unity:MemoryWarning;"+__localizeCommon.GameName);

		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
}
