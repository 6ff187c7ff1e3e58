/*
 * Holds the constants the rest of the game uses to recognise objects by tag, to pick physics
 * layers, to place sprites in sorting layers, and to choose acoustic sound and canvas-state
 * values. There is no logic here: other code reads each value directly as a public static field.
 * Every string must match the name set up in the Unity project exactly, and every integer must
 * match the layer slot it names.
 */
namespace SelveRa.EvbeLia
{
	/// <summary>
	/// The fields are static but neither const nor readonly, so code elsewhere can reassign one at
	/// runtime, and every later reader then sees the new value.
	/// </summary>
	public static class GameLayersAndTags
	{
		// Tags
		public static string T_GRABBABLE = "Grabbable";
		/// <summary>
		/// Each tag string must match a tag defined in the project's tag list exactly, including
		/// case and spaces, because tags are compared as plain text.
		/// </summary>
		public static string T_PLAYER = "Player";
		public static string T_PLAYER_HIDDEN = "Player Hidden";
		public static string T_AI_PATH = "AI Path";
		public static string T_AI_BORDER = "AI Border";
		public static string T_AI_ENEMY_FACTION = "AI Enemy Faction";
		public static string T_AI_PLAYER_FACTION = "AI Player Faction";
		public static string T_CHARACTER_WEAPON = "Character Weapon";
		public static string T_DEATH_FALL = "Death Fall";
		public static string T_DEATH_CRUSH = "Death crush";
		public static string T_DEATH_LIGHTNING = "Death Lightning";
		public static string T_LIGHT_MACHINERY = "Light Machinery";
		public static string T_LIGHT_BULLET_SOURCE = "Light Bullet Source";
		public static string T_SAVE_GAME_TRIGGER = "Save Game Trigger";
		public static string T_ACTIVATION_TRIGGER = "Activation Trigger";
		public static string T_DARK_LIGHT = "Dark Light";
		public static string T_DARK_LIGHT_NODE = "Dark Light Node";
		public static string T_DARK_LIGHT_AGENT = "Dark Light Agent";
		public static string T_DARK_LIGHT_BLOB = "Dark Light Blob";
		public static string T_PLAYER_SPAWNPOINT = "Player Spawnpoint";
		public static string T_VISUALS_ACTIVATOR = "Visuals Activator";
		public static string T_DEATH_MINE = "Death Mine";
		public static string T_MINE_CONTAINER = "Mine Container";
		public static string T_MOTION_SENSOR = "Motion Sensor";
		public static string T_BARRIER = "Barrier";
		public static string T_MOVING_PLATFORM = "Moving Platform";
		public static string T_AI_TO_DEATH = "AI To Death";
		public static string T_FORCE_WALK = "Force Walk";
		public static string T_CAMERA_GENERAL_LISTENER = "Camera Listener";
		/// <summary>
		/// MainCamera is Unity's built-in tag, and Camera.main finds the camera that carries it.
		/// </summary>
		public static string T_MAIN_CAMERA = "MainCamera";
		public static string T_DARK_ZONE_GRASS = "Dark Zone Grass";
		public static string T_CURVE_BASED_WALK = "Curve Based Walk";
		public static string T_TELEPORT = "Teleport";
		public static string T_MACHINERY_DONUT = "MachineryDonut";
		public static string T_CHARACTER_OVERRIDE_TRIGGER = "Character Override Trigger";
		public static string T_DEATH_LIGHTNING_SENSOR = "Death Lightning Sensor";
		public static string T_CAMERA_SOUND_DESIGN_LISTENER = "Camera Sound Design Listener";
		public static string T_CAMERA_DEVICE_FX_LISTENER = "Camera Device FX Listener";

		// Physics layers
		public static int L_TRANSPARENT_FX = 1;
		/// <summary>
		/// Layer values are indices from 0 to 31, not bit masks. To build or test a mask, shift
		/// them: 1 &lt;&lt; L_GROUND is 1 &lt;&lt; 9 = 512, and combining L_GROUND with
		/// L_INTERACTIVE gives 512 | 1024 = 1536.
		/// </summary>
		public static int L_PLAYABLE_CHARACTER = 8;
		public static int L_GROUND = 9;
		public static int L_INTERACTIVE = 10;
		public static int L_EQUIPMENT = 11;
		public static int L_LIGHT_CONTAINER = 12;
		public static int L_AI_CHARACTER = 13;
		public static int L_AI_TRIGGER = 14;
		public static int L_PLAYABLE_TRIGGER = 15;
		public static int L_DARK_ZONE = 16;
		public static int L_POSTPROCESSING = 17;
		public static int L_CONTROLLED_CHARACTER = 18;
		public static int L_CHARACTER_TRIGGER = 19;
		public static int L_PARTICLE_COLLIDER = 20;
		public static int L_LIGHT_BULLET = 21;
		public static int L_DARK_LIGHT = 22;
		public static int L_LIGHT_ZONE = 23;
		public static int L_CAMERA_FX_ELEMENT = 24;
		public static int L_LIGHT_CONTAINER_EMPTY = 25;
		public static int L_LIGHT_CONTAINER_FULL = 26;
		public static int L_CAMERA_THREAT_OBJECT = 27;
		public static int L_DARK_LIGHT_TRIGGER = 28;
		/// <summary>
		/// The highest index used here is 29, inside the 32 slots a LayerMask can hold.
		/// </summary>
		public static int L_VISUAL_PARTICLE_SYSTEM = 29;


		// Sprite Renderer Layers
		public static string SL_DEFAULT = "Default"; // NO USAR, NO TOCAR
		public static string SL_FOREGROUND = "Foreground"; // NO USAR, ESTA PARA TODO EL JUEGO

		// Determinan a que esta sobre que
		public static string SL_GROUND = "Ground";
		/// <summary>
		/// Sorting layers are looked up by name. The draw order between them comes from the order
		/// of sorting layers in the project settings, not from the order of these fields.
		/// </summary>
		public static string SL_GAME_ELEMENT_FOREGROUND = "GameElementForeground";
		public static string SL_NON_PLAYABLE_CHARACTER_FRONT = "NonPlayableCharacterFront";
		public static string SL_NON_PLAYABLE_CHARACTER_MID = "NonPlayableCharacterMid";
		public static string SL_NON_PLAYABLE_CHARACTER_BACK = "NonPlayableCharacterBack";
		public static string SL_PLAYABLE_CHARACTER_FRONT = "PlayableCharacterFront";
		public static string SL_PLAYABLE_CHARACTER_MID = "PlayableCharacterMid";
		public static string SL_PLAYABLE_CHARACTER_BACK = "PlayableCharacterBack";
		public static string SL_HIDDEN_PLAYABLE_CHARACTER = "HiddenPlayableCharacter";
		public static string SL_GAME_ELEMENT_BACKGROUND = "GameElementBackground";
		public static string SL_BACKGROUND_NEAR = "BackgroundNear";
		public static string SL_BACKGROUND_MIDDLE = "BackgroundMiddle";
		public static string SL_BACKGROUND_FAR = "BackgroundFar";
		public static string SL_BACKGROUND_STATIC = "BackgroundStatic";
		public static string SL_PARTICLE_COLLIDER = "ParticleCollider";

		// Acoustic Sounds
		public static uint AS_T_GROUND = 0;
		/// <summary>
		/// The values run consecutively from 0 to 4, with the three erosion entries at 2, 3 and 4.
		/// </summary>
		public static uint AS_T_DARK_LIGHT_GROUND = 1;
		public static uint AS_T_EROSION_1 = 2;
		public static uint AS_T_EROSION_2 = 3;
		public static uint AS_T_EROSION_3 = 4;

		// UI Canvas Checker
		public static int UI_ACTIVE_CANVAS = 1;
		/// <summary>
		/// Canvas state is kept as an int rather than a bool, with 1 for active and 0 for not
		/// active.
		/// </summary>
		public static int UI_NOT_ACTIVE_CANVAS = 0;
	}
}
