/*
 * Debug settings held in ThugInfo.Debug: start scene, test character and level, and gameplay
 * toggles.
 */
using System;

namespace Info {
	[Serializable]
	public class DebugInfo {
		public int StartScene;
		public string DebugCharacterCode;
		public int DebugGameLevelId;
		public bool DisableBossSpawn;
		public bool GodMode;
		public bool SpawnPowerUpOnAllEnemyKill;
	}
}
