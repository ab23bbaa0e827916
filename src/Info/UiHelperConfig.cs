/*
 * Three colors for error, warning and information messages.
 */
using System;
using UnityEngine;

namespace Info {
	[Serializable]
	public class UiHelperConfig {
		public Color ErrorColor;
		public Color WarningColor;
		public Color InformationColor;
	}
}
