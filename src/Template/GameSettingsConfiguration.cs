/*
 * Holds game option flags as plain boolean fields, where every flag defaults to false except
 * showSettings and enableSound, which default to true.
 */
using DallaVo;

using System;

using UnityEngine;

namespace Template {
	/// <summary>
	/// Marked Serializable so Unity can save these flags as part of an owning object.
	/// </summary>
	[Serializable]
	public class GameSettingsConfiguration {
		public bool neverDisplayLogo = false;
		public bool disableLogoAfterPlay = false;
		public bool disableScoreDisplay = false;
		[Label( "Allow Auto Start Game" )]
		public bool autoStartGame = false;
		[Label( "Allow Auto Restart Game" )]
		public bool autoRestartGame = false;
		public bool allowBonus = false;
		public bool disableReview = false;
		public bool disableNotifications = false;
		public bool enableMusic = false;
		public bool showPlayerName = false;
		public bool showSettings = true;
		public bool enableSound = true;
	}
}
