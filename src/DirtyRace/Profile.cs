/*
 * Keeps one save slot's state in a single shared instance and copies it to and from a key–value
 * SaveManager, with per-slot keys prefixed "p" plus the slot number. ResetToDefaults plus Save
 * creates a slot. Delete removes one. LoadProfile reads a slot with the reader for its stored
 * version, then Updater migrates the stored data one step at a time up to version 15 and saves it
 * again. Much of the state sits in static fields and in other singletons (VFactory,
 * MissionControl, ParkingManager, PlayerController, Steering), so loading or resetting a slot
 * overwrites that shared game state too. Apply then pushes the loaded display, audio, car and race
 * settings out to those systems.
 */
using JALVIVIK.Vehicle;
using Rewired;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace JALVIVIK.DirtyRace {
	/// <summary>
	/// The constructor is private and the only instance is the static one behind Instance, so every
	/// caller reads and writes the same slot state. Loading another slot overwrites it in place
	/// rather than creating a second object.
	/// </summary>
	public sealed class Profile {
		/// <summary>
		/// Display settings held as statics. ResetToDefaults or a version reader fills them, Save
		/// writes them under the slot prefix, and Apply pushes them to Unity. The toggles are ints:
		/// fullscreenToggle counts as on when above zero, and vSyncToggle goes straight into
		/// QualitySettings.vSyncCount.
		/// </summary>
		public class VisualQualitySettings {
			/// <summary>
			/// ResetToDefaults stores 1 when QualitySettings.antiAliasing is above zero, otherwise
			/// 0. The Apply method below never reads it; it is only reset, loaded and saved.
			/// </summary>
			public static int currentAntialiasLevel;
			public static int currentQualityLevel;
			/// <summary>
			/// New slots turn it on when the quality level is above 1. UpdateVersion14 derives it
			/// the same way from the stored quality level, and later saves keep it as a 1/0 int
			/// under ".atmosphere".
			/// </summary>
			public static bool atmosphere;
			public static int vSyncToggle;
			public static int fullscreenToggle;
			/// <summary>
			/// ResetToDefaults sets -1. The readers fall back to 0 when the key is absent.
			/// </summary>
			public static float drawDistance;
			/// <summary>
			/// A width or height of zero means no stored resolution. Apply then keeps the current
			/// screen mode, which is what saves older than version 3 get, because their readers
			/// leave both at zero or at the reset values.
			/// </summary>
			public static int currentScreenWidth;
			public static int currentScreenHeight;
			/// <summary>
			/// Applies fullscreen, the stored resolution when one is usable, vSync and the quality
			/// level, then asks the camera manager to refresh post-processing. It reads only the
			/// static fields, so it can run before or after a slot is loaded.
			/// </summary>
			public static void Apply() {
				// Screen.fullScreen is assigned here and again on the last line, so the final
				// write to it comes after SetResolution and SetQualityLevel have run.
				Screen.fullScreen = (Profile.VisualQualitySettings.fullscreenToggle > 0);
				// Both sizes must be non-zero. A slot with no resolution keys reads 0 for them and
				// keeps the current mode.
				if (Profile.VisualQualitySettings.currentScreenWidth != 0 && Profile.VisualQualitySettings.currentScreenHeight != 0) {
					Resolution[] resolutions = Screen.resolutions;
					// Every listed mode that passes IsResolutionSupported and has exactly the
					// stored size gets applied. If Screen.resolutions lists 1920x1080 at three
					// refresh rates and 1920x1080 is stored, SetResolution runs three times with
					// the same size, and the last call stands. A stored size that is not listed
					// changes nothing.
					for (int i = 0; i < resolutions.Length; i++) {
						Resolution resolution = resolutions[i];
						if (Profile.IsResolutionSupported(resolution) && Profile.VisualQualitySettings.currentScreenWidth == resolution.width && Profile.VisualQualitySettings.currentScreenHeight == resolution.height) {
							Screen.SetResolution(resolution.width, resolution.height, Profile.VisualQualitySettings.fullscreenToggle > 0);
						}
					}
				}
				// Passed through unchanged: 0 turns vSync off and 1 waits for every vertical
				// blank. ResetToDefaults stores 1.
				QualitySettings.vSyncCount = Profile.VisualQualitySettings.vSyncToggle;
				// The second argument lets Unity apply expensive changes, such as antialiasing, at
				// once instead of deferring them.
				QualitySettings.SetQualityLevel(Profile.VisualQualitySettings.currentQualityLevel, true);
				// Called after SetQualityLevel, so the camera manager sees the new quality level
				// when it rebuilds its post-processing stack.
				CameraManager.Instance.UpdatePostProcessingStack();
				Screen.fullScreen = (Profile.VisualQualitySettings.fullscreenToggle > 0);
			}
		}
		/// <summary>
		/// When true, EnableSave ignores its value and Apply skips the race unlocks. The field
		/// initialiser and the constructor both leave it false.
		/// </summary>
		private bool debugMode = false;
		/// <summary>
		/// The current slot number, 1 by default. GetProfileID(-1) turns it into the "p"+number
		/// prefix used by every per-slot key, so it must match the slot being read or written.
		/// </summary>
		private int profileIndex = 1;
		private string name = "";
		/// <summary>
		/// Stored as an int under ".skill". Readers cast whatever int they find straight to the
		/// enum without checking it.
		/// </summary>
		public Driver.Skills skill = Driver.Skills.NOVICE;
		/// <summary>
		/// Current on-disk format. LoadProfile upgrades older saves up to this number, and Save
		/// writes it.
		/// </summary>
		private const int saveVersion = 15;
		/// <summary>
		/// Holds every slot plus the global keys "build.version", "language" and "selectedIndex".
		/// The constructor creates it and hands it to VFactory, so car parts live in the same store
		/// as the profile keys.
		/// </summary>
		public SaveManager saveManager;
		/// <summary>
		/// ResetToDefaults sets it to GM.CurrentRevision. Readers from version 3 on load it, and
		/// Save always writes it back.
		/// </summary>
		public int showedRevision;
		/// <summary>
		/// In degrees. It starts at 270, ResetControlsValues sets 180,
		/// ResetSteeringWheelControlsToDefault sets 270, and the version 12–15 reader loads
		/// ".joystick_steering_maxrotation" with 180 as the fallback.
		/// </summary>
		public float joyMaxSteeringWheelRotation = 270f;
		/// <summary>
		/// Player money. ResetToDefaults starts it at 5000. It has been stored as a double since
		/// UpdateVersion10; earlier saves hold a float, which only that step converts.
		/// </summary>
		public static double balance;
		/// <summary>
		/// Static field initialisers run in textual order, so this constructor runs before the
		/// statics declared below get their initial values. Anything the constructor writes to them
		/// is later overwritten by those initialisers; the UseHShift write, for example, is
		/// followed by useHShift = false.
		/// </summary>
		private static readonly Profile instance = new Profile();
		/// <summary>
		/// Holds "Hood" only until ResetToDefaults sets "Cockpit". Readers replace it with the
		/// saved string and fall back to an empty string.
		/// </summary>
		public static string driveCamera = "Hood";
		/// <summary>
		/// Readers from version 4 on load it. ResetToDefaults clears it to an empty string.
		/// </summary>
		public static string lastMode = "";
		/// <summary>
		/// Master volume. Apply hands it and the three volumes below to AudioManager.
		/// ResetToDefaults uses 1, 0.8, 0.3 and 0.3, while readers fall back to 0 for a missing
		/// key.
		/// </summary>
		public static float volume = 1f;
		public static float sfxVolume = 1f;
		public static float menuMusicVolume = 1f;
		public static float raceMusicVolume = 1f;
		/// <summary>
		/// Stored as the enum's int value under ".gender".
		/// </summary>
		public static Gender gender = Gender.MALE;
		/// <summary>
		/// Medal counts, each saved as an int and reset to 0.
		/// </summary>
		public static int gold = 0;
		public static int silver = 0;
		public static int bronze = 0;
		public static float normalOilPrice = 6f;
		public static float sportOilPrice = 15f;
		public static float racingOilPrice = 25f;
		/// <summary>
		/// In degrees. It is 60 after a reset and is the fallback readers use from version 11 on.
		/// </summary>
		public float cockpitCameraFoV = 60f;
		/// <summary>
		/// Backing store for JoystickDeadzone. Writes that go through the property also call
		/// PlayerController.SetJoystickDeadzone; direct writes to this field do not.
		/// </summary>
		private static float joystickDeadzone;
		/// <summary>
		/// These four are plain values with no side effect when written. Only the keyboard pair is
		/// copied into Steering, by ResetControlsValues and the readers from version 3 on. The
		/// joystick pair is only reset, loaded and saved here.
		/// </summary>
		private static float keyboardSensitivity = 1.4f;
		private static float keyboardGamma = 0.5f;
		private static float joystickSensitivity = 1.4f;
		private static float joystickGamma = 0.5f;
		/// <summary>
		/// Names of the cars the player owns, saved as a comma list. ResetToDefaults makes it
		/// empty, RemoveSavedCars can leave it null, and readers replace it only when the stored
		/// list is non-empty. AddCar, DeleteCar and validateCarlist all expect it to be non-null.
		/// </summary>
		private List<string> carList;
		/// <summary>
		/// Keys of the stored best results, split from ".results". It stays null until a reader
		/// finds that key non-empty. UpdateVersion4 walks it to convert text records, and readers
		/// from version 5 on use it to rebuild bestResults.
		/// </summary>
		private string[] raceList;
		/// <summary>
		/// Save overwrites it with the name of the player's current car before writing, so the
		/// value set in memory between saves does not reach storage.
		/// </summary>
		private string activeCar;
		/// <summary>
		/// Saved under ".garageCounter". UpdateVersion7 treats zero as a player with no progress
		/// and skips its mission back-fill.
		/// </summary>
		private int garageCounter = 0;
		private static bool useHShift = false;
		/// <summary>
		/// A comma list of item keys from old saves. UpdateVersion3 moves the stored ".items" value
		/// into the garage storage list and deletes the key.
		/// </summary>
		public string items;
		public string lastStorageBox;
		/// <summary>
		/// The frame rate target. It is 60 after a reset and is the fallback readers use from
		/// version 11 on.
		/// </summary>
		public int targetFPS;
		/// <summary>
		/// In-game time as a double. Versions 3 to 7 stored it as a float, which LoadVersion8
		/// rewrites as a double in storage. The version 3–7 readers cast the float they find.
		/// </summary>
		public static double time = 0.0;
		/// <summary>
		/// These lists are joined with ',' on Save and split on ',' when loaded. An element
		/// containing a comma would come back as two elements.
		/// </summary>
		public List<string> friends = new List<string>();
		public List<string> prizeCars = new List<string>();
		public List<string> beatenUpRacers = new List<string>();
		public List<string> places = new List<string>();
		/// <summary>
		/// Keyed by RaceResult.Key. Readers and converters fill it with Add, which throws on a
		/// repeated key; that exception would end LoadProfile's try block and be logged.
		/// </summary>
		public Dictionary<string, RaceResult> bestResults = new Dictionary<string, RaceResult>();
		public List<string> gifts = new List<string>();
		/// <summary>
		/// Maps "customBox.N" ids to titles. Save stores each pair as "id,title" and joins the
		/// pairs with ';'.
		/// </summary>
		public Dictionary<string, string> customBoxes = new Dictionary<string, string>();
		public float canVolume = 20f;
		/// <summary>
		/// Save sets this to 0 before writing it, so the stored ".cameraIndex" is 0 after every
		/// save made by this class.
		/// </summary>
		private int cameraIndex = 0;
		/// <summary>
		/// The four point counters are saved as ints and reset to 0 by ResetToDefaults.
		/// </summary>
		public int skillpoints = 0;
		public int racepoints = 0;
		public int dealerpoints = 0;
		public int mechanicpoints = 0;
		/// <summary>
		/// Saved as 1 for true and 0 for false under ".shifter". A stored value other than 1 reads
		/// back as false.
		/// </summary>
		public bool autoShifter = false;
		/// <summary>
		/// Starts at 10 after a reset. Version 1–2 readers load ".petrolInCan", and UpdateVersion3
		/// moves the stored value into the garage's parking house.
		/// </summary>
		public float petrolInCan = 0f;
		/// <summary>
		/// Serial of the player's cargo record, where zero means none. UpdateVersion3 expands shop
		/// product ids in that record's "cargoContent".
		/// </summary>
		public int playerCargoSerial = 0;
		public int playerPetrolCanSerial = 0;
		/// <summary>
		/// NONE means the language has not been resolved yet. The currentLang getter then reads the
		/// stored value once.
		/// </summary>
		public Language m_currentLang = Language.NONE;
		/// <summary>
		/// The next number CreateStorageBox hands out. It only counts up, so deleting a box does
		/// not free its number.
		/// </summary>
		private int customBoxId = 0;
		public static Profile Instance {
			get {
				return Profile.instance;
			}
		}
		/// <summary>
		/// Checks the build string the last Save left in the global "build.version" key. An empty
		/// string means a fresh store and returns at once. A string starting with "0.9" wipes every
		/// slot through DeleteAll before returning. The result is true on every path.
		/// </summary>
		public bool CheckBuildVersion() {
			string buildVersion = this.saveManager.GetString("build.version", "");
			if (buildVersion.Length == 0) {
				return true;
			}
			if (buildVersion.StartsWith("0.9")) {
				this.DeleteAll();
			}
			return true;
		}
		public bool DebugMode {
			get {
				return this.debugMode;
			}
			set {
				this.debugMode = false;
			}
		}
		/// <summary>
		/// False turns off both reads and writes in SaveManager, and true turns both on. The value
		/// is ignored in debug mode or when no store exists.
		/// </summary>
		public bool EnableSave {
			set {
				if (!this.debugMode && this.saveManager != null) {
					this.saveManager.disableLoad = !value;
					this.saveManager.disableSave = !value;
				}
			}
		}
		public int Index {
			get {
				return this.profileIndex;
			}
			set {
				this.profileIndex = value;
			}
		}
		/// <summary>
		/// The slot selected at the last Save, read from the global "selectedIndex" key. It is 1
		/// when the key is absent. It does not change Index.
		/// </summary>
		public int savedIndex {
			get {
				return this.saveManager.GetInt("selectedIndex", 1);
			}
		}
		public string Name {
			get {
				return this.name;
			}
			set {
				this.name = value;
			}
		}
		/// <summary>
		/// Reads and writes the first input behaviour (id 0) of the Rewired player stored in
		/// PlayerController. The getter returns 1 while the player, its controllers or their maps
		/// are still null, and the setter then does nothing.
		/// </summary>
		public static float DigitalAxisSensitivity {
			get {
				InputBehavior inputBehavior = null;
				if (PlayerController.playerInput != null && PlayerController.playerInput.controllers != null && PlayerController.playerInput.controllers.maps != null) {
					inputBehavior = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
				}
				if (inputBehavior == null) {
					return 1f;
				}
				return inputBehavior.digitalAxisSensitivity;
			}
			set {
				if (PlayerController.playerInput != null && PlayerController.playerInput.controllers != null && PlayerController.playerInput.controllers.maps != null) {
					InputBehavior inputBehavior = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (inputBehavior != null) {
						inputBehavior.digitalAxisSensitivity = value;
						// Gravity follows sensitivity at twice its value, so writing 4 (as
						// ResetControlsValues does) also sets gravity to 8. A later
						// DigitalAxisGravity write replaces that.
						inputBehavior.digitalAxisGravity = value * 2f;
					}
				}
			}
		}
		/// <summary>
		/// Backed by Rewired's buttonDeadZone on input behaviour 0. It falls back to 1 when input
		/// is not ready, and writes are dropped until it is.
		/// </summary>
		public static float KeyboardDeadzone {
			get {
				InputBehavior inputBehavior = null;
				if (PlayerController.playerInput != null && PlayerController.playerInput.controllers != null && PlayerController.playerInput.controllers.maps != null) {
					inputBehavior = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
				}
				if (inputBehavior == null) {
					return 1f;
				}
				return inputBehavior.buttonDeadZone;
			}
			set {
				if (PlayerController.playerInput != null && PlayerController.playerInput.controllers != null && PlayerController.playerInput.controllers.maps != null) {
					InputBehavior inputBehavior = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (inputBehavior != null) {
						inputBehavior.buttonDeadZone = value;
					}
				}
			}
		}
		/// <summary>
		/// Unlike the Rewired-backed properties, this one keeps its own static value and tells
		/// PlayerController to apply it on every write, so it works before input is set up.
		/// </summary>
		public static float JoystickDeadzone {
			get {
				return Profile.joystickDeadzone;
			}
			set {
				Profile.joystickDeadzone = value;
				PlayerController.SetJoystickDeadzone();
			}
		}
		/// <summary>
		/// Only LoadVersion2 writes this directly. Elsewhere gravity is set as a side effect of
		/// DigitalAxisSensitivity.
		/// </summary>
		public static float DigitalAxisGravity {
			get {
				InputBehavior inputBehavior = null;
				if (PlayerController.playerInput != null && PlayerController.playerInput.controllers != null && PlayerController.playerInput.controllers.maps != null) {
					inputBehavior = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
				}
				if (inputBehavior == null) {
					return 1f;
				}
				return inputBehavior.digitalAxisGravity;
			}
			set {
				if (PlayerController.playerInput != null && PlayerController.playerInput.controllers != null && PlayerController.playerInput.controllers.maps != null) {
					InputBehavior inputBehavior = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (inputBehavior != null) {
						inputBehavior.digitalAxisGravity = value;
					}
				}
			}
		}
		/// <summary>
		/// Backed by Rewired's joystickAxisSensitivity on input behaviour 0. It returns 1 while
		/// input is not ready.
		/// </summary>
		public static float JoystickAxisSensitivity {
			get {
				InputBehavior inputBehavior = null;
				if (PlayerController.playerInput != null && PlayerController.playerInput.controllers != null && PlayerController.playerInput.controllers.maps != null) {
					inputBehavior = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
				}
				if (inputBehavior == null) {
					return 1f;
				}
				return inputBehavior.joystickAxisSensitivity;
			}
			set {
				if (PlayerController.playerInput != null && PlayerController.playerInput.controllers != null && PlayerController.playerInput.controllers.maps != null) {
					InputBehavior inputBehavior = PlayerController.playerInput.controllers.maps.GetInputBehavior(0);
					if (inputBehavior != null) {
						inputBehavior.joystickAxisSensitivity = value;
					}
				}
			}
		}
		/// <summary>
		/// Shared with Steering.globalSensitivity. ResetControlsValues and the readers copy the
		/// keyboard sensitivity here, never the joystick one.
		/// </summary>
		public static float SteeringSensitivity {
			get {
				return Steering.globalSensitivity;
			}
			set {
				Steering.globalSensitivity = value;
			}
		}
		public static float SteeringGamma {
			get {
				return Steering.globalGamma;
			}
			set {
				// Clamped to 0..1 on write: 1.3 is stored as 1 and -0.2 as 0.
				Steering.globalGamma = Mathf.Clamp01(value);
			}
		}
		public static float KeyboardSensitivity {
			get {
				return Profile.keyboardSensitivity;
			}
			set {
				Profile.keyboardSensitivity = value;
			}
		}
		public static float KeyboardGamma {
			get {
				return Profile.keyboardGamma;
			}
			set {
				Profile.keyboardGamma = value;
			}
		}
		public static float JoystickSensitivity {
			get {
				return Profile.joystickSensitivity;
			}
			set {
				Profile.joystickSensitivity = value;
			}
		}
		public static float JoystickGamma {
			get {
				return Profile.joystickGamma;
			}
			set {
				Profile.joystickGamma = value;
			}
		}
		public static bool DirectSteering {
			get {
				return Steering.directSteering;
			}
			set {
				Steering.directSteering = value;
			}
		}
		/// <summary>
		/// The H-shifter and the automatic clutch are kept opposite each other: writing true turns
		/// VFactory.useAutoClutch off, and false turns it on.
		/// </summary>
		public static bool UseHShift {
			get {
				return Profile.useHShift;
			}
			set {
				Profile.useHShift = value;
				VFactory.useAutoClutch = !value;
			}
		}
		/// <summary>
		/// Returns the live list, not a copy, so callers that change it change the profile. It can
		/// be null after RemoveSavedCars until the next ResetToDefaults.
		/// </summary>
		public List<string> CarList {
			get {
				return this.carList;
			}
		}
		public string ActiveCar {
			get {
				return this.activeCar;
			}
			set {
				this.activeCar = value;
			}
		}
		/// <summary>
		/// Counts a null list as zero cars.
		/// </summary>
		public int NumberOfCars {
			get {
				if (this.carList != null) {
					return this.carList.Count;
				}
				return 0;
			}
		}
		public int GarageCounter {
			get {
				return this.garageCounter;
			}
			set {
				this.garageCounter = value;
			}
		}
		/// <summary>
		/// Resolved lazily. The first read after the field is NONE falls back to AUS, then tries to
		/// parse the global "language" key as a Language name.
		/// </summary>
		public Language currentLang {
			get {
				if (this.m_currentLang == Language.NONE) {
					this.m_currentLang = Language.AUS;
					string language = this.saveManager.GetString("language", "");
					try {
						if (!string.IsNullOrEmpty(language)) {
							// Enum.Parse throws for text that names no member. The catch logs it
							// and keeps AUS, so a bad stored value never escapes this getter.
							this.m_currentLang = (Language)Enum.Parse(typeof(Language), language);
						}
					} catch (Exception ex) {
						Debug.LogException(ex);
						this.m_currentLang = Language.AUS;
					}
				}
				return this.m_currentLang;
			}
			set {
				this.m_currentLang = value;
			}
		}
		/// <summary>
		/// Runs once, from the static field initialiser. Load and save start enabled because
		/// debugMode is false. VFactory is initialised with the same SaveManager, so parts are
		/// stored next to the profile keys.
		/// </summary>
		private Profile() {
			this.saveManager = new SaveManager();
			this.debugMode = false;
			this.saveManager.disableLoad = this.debugMode;
			this.saveManager.disableSave = this.debugMode;
			VFactory.Instance.Init(this.saveManager);
			this.items = "";
			// Also turns VFactory.useAutoClutch on. The useHShift initialiser that runs after this
			// constructor sets the same value again.
			Profile.UseHShift = false;
		}
		/// <summary>
		/// Puts the slot and every shared system it touches back to new-game values without writing
		/// to storage. profileIndex is set first because GetProfileID(-1) further down builds
		/// VFactory's profile id from it. LoadProfile calls it before each read, CreateProfile
		/// before its first save, and Delete after removing the keys.
		/// </summary>
		private void ResetToDefaults(int index) {
			this.profileIndex = index;
			// This resets the Rewired-backed settings too, which only take effect if the Rewired
			// player already exists.
			this.ResetControlsToDefault();
			this.showedRevision = GM.CurrentRevision;
			Profile.gender = Gender.MALE;
			this.garageCounter = 0;
			this.Name = "";
			Profile.driveCamera = "Cockpit";
			this.skill = Driver.Skills.NOVICE;
			this.skillpoints = 0;
			this.racepoints = 0;
			this.mechanicpoints = 0;
			this.dealerpoints = 0;
			Profile.gold = 0;
			Profile.silver = 0;
			Profile.bronze = 0;
			this.cameraIndex = 0;
			// The starting money for a new or reset slot.
			Profile.balance = 5000.0;
			Profile.time = 0.0;
			MissionControl.Instance.MissionName = "";
			MissionControl.Instance.MissionData = null;
			Profile.volume = 1f;
			Profile.sfxVolume = 0.8f;
			Profile.menuMusicVolume = 0.3f;
			Profile.raceMusicVolume = 0.3f;
			Profile.VisualQualitySettings.drawDistance = -1f;
			this.petrolInCan = 10f;
			this.friends.Clear();
			this.beatenUpRacers.Clear();
			this.places.Clear();
			// Display settings start from what the screen and QualitySettings report right now, so
			// a new slot keeps the current mode until the player changes it.
			Profile.VisualQualitySettings.currentScreenWidth = Screen.width;
			Profile.VisualQualitySettings.currentScreenHeight = Screen.height;
			Profile.VisualQualitySettings.currentQualityLevel = QualitySettings.GetQualityLevel();
			// An antiAliasing value of 2, 4 or 8 becomes 1, and 0 stays 0.
			Profile.VisualQualitySettings.currentAntialiasLevel = (QualitySettings.antiAliasing > 0 ? 1 : 0);
			Profile.VisualQualitySettings.vSyncToggle = 1;
			Profile.VisualQualitySettings.fullscreenToggle = 1;
			// Quality levels 0 and 1 start with atmosphere off, and higher levels with it on.
			Profile.VisualQualitySettings.atmosphere = (Profile.VisualQualitySettings.currentQualityLevel > 1);
			this.targetFPS = 60;
			this.cockpitCameraFoV = 60f;
			// The factory is reset before it is pointed at this slot's id. With index 2,
			// VFactory.Instance.Profile becomes "p2".
			VFactory.Instance.Reset();
			VFactory.Instance.Profile = this.GetProfileID(-1);
			this.carList = new List<string>();
			this.prizeCars = new List<string>();
			this.lastStorageBox = "";
			this.playerCargoSerial = 0;
			this.playerPetrolCanSerial = 0;
			Profile.lastMode = "";
			// Clears the in-memory parking state. Readers from version 5 on refill it with
			// ParkingManager.Instance.Load.
			ParkingManager.Instance.Reset();
			// Cleared so the updaters only see result keys that the current read found.
			this.raceList = null;
			this.items = "";
			this.bestResults.Clear();
			this.gifts.Clear();
			this.customBoxes.Clear();
			this.customBoxId = 0;
			// Mission progress is cleared here. Readers from version 8 on restore it, and
			// UpdateVersion7 back-fills two entries for older saves.
			MissionControl.Instance.completedMissions.Clear();
			MissionControl.Instance.LastMissionTime = 0.0;
			MissionControl.Instance.raceMissionPoints = 0;
			MissionControl.Instance.dealerMissionPoints = 0;
			MissionControl.Instance.triggeredMissions = 0;
		}
		/// <summary>
		/// Empties the keymap string, turns the auto-shifter and H-shifter off and direct steering
		/// on, then resets sensitivities and deadzones through ResetControlsValues.
		/// </summary>
		public void ResetControlsToDefault() {
			PlayerController.KeymapSettings = "";
			this.autoShifter = false;
			Profile.DirectSteering = true;
			Profile.UseHShift = false;
			this.ResetControlsValues();
		}
		/// <summary>
		/// Touches only joystick and wheel values. Sensitivity and gamma are written to the plain
		/// statics, while the deadzone goes through its property so PlayerController is told.
		/// </summary>
		public void ResetSteeringWheelControlsToDefault() {
			Profile.joystickSensitivity = 3f;
			Profile.joystickGamma = 0.5f;
			Profile.JoystickDeadzone = 0.02f;
			this.joyMaxSteeringWheelRotation = 270f;
		}
		/// <summary>
		/// Writes the Rewired values through their properties, so those values only hold if input
		/// is already set up. The last two lines copy the keyboard values into Steering:
		/// sensitivity 0.425 and gamma 0.5, which already lies inside the 0..1 clamp.
		/// </summary>
		private void ResetControlsValues() {
			Profile.DigitalAxisSensitivity = 4f;
			Profile.JoystickDeadzone = 0.07f;
			Profile.KeyboardDeadzone = 0.03f;
			Profile.JoystickAxisSensitivity = 1f;
			Profile.keyboardSensitivity = 0.425f;
			Profile.keyboardGamma = 0.5f;
			Profile.joystickSensitivity = 1.41f;
			Profile.joystickGamma = 0f;
			this.joyMaxSteeringWheelRotation = 180f;
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
		}
		/// <summary>
		/// -1 selects the current slot. With profileIndex 3, GetProfileID() and GetProfileID(3)
		/// both return "p3", and GetProfileID(2) returns "p2".
		/// </summary>
		public string GetProfileID(int index = -1) {
			if (index == -1) {
				index = this.profileIndex;
			}
			return "p" + index.ToString();
		}
		/// <summary>
		/// A slot counts as present when its ".name" key holds a non-empty string. A slot saved
		/// with an empty name therefore reads as absent.
		/// </summary>
		public bool IsProfileExists(int index) {
			string key = this.GetProfileID(index) + ".name";
			return !string.IsNullOrEmpty(this.saveManager.GetString(key, ""));
		}
		/// <summary>
		/// Loads a slot. It always resets to defaults first, then reads with the loader that
		/// matches the stored version, then runs Updater to step the data up to version 15. Any
		/// exception is logged, leaving whatever state had been reached, but the slot is still
		/// selected.
		/// </summary>
		public void LoadProfile(int index) {
			try {
				// Resetting first means anything a reader does not read (a missing key, or a field
				// an older version lacked) takes a new-game value rather than one left from the
				// previous slot.
				this.ResetToDefaults(index);
				if (this.IsProfileExists(index)) {
					string profileID = this.GetProfileID(index);
					// A missing ".version" reads as 0. That value, and any number other than 1 to
					// 15, lands in the default branch, which deletes the slot.
					switch (this.saveManager.GetInt(profileID + ".version", 0)) {
					case 1:
						// Example: a version 7 save is read by LoadVersion7, then Updater(7, ...)
						// runs UpdateVersion7 through UpdateVersion15 and saves it as version 15.
						// The next load then takes the case 15 path.
						this.LoadVersion1(profileID);
						this.Updater(1, profileID);
						break;
					case 2:
						this.LoadVersion2(profileID);
						this.Updater(2, profileID);
						break;
					case 3:
						this.LoadVersion3(profileID);
						this.Updater(3, profileID);
						break;
					case 4:
						this.LoadVersion4(profileID);
						this.Updater(4, profileID);
						break;
					case 5:
						this.LoadVersion5(profileID);
						this.Updater(5, profileID);
						break;
					case 6:
						this.LoadVersion6(profileID);
						this.Updater(6, profileID);
						break;
					case 7:
						this.LoadVersion7(profileID);
						this.Updater(7, profileID);
						break;
					case 8:
						this.LoadVersion8(profileID);
						this.Updater(8, profileID);
						break;
					case 9:
						// Versions 9 and 10 share one reader. Only the updater's starting step
						// differs.
						this.LoadVersion_9_to_10(profileID);
						this.Updater(9, profileID);
						break;
					case 10:
						this.LoadVersion_9_to_10(profileID);
						this.Updater(10, profileID);
						break;
					case 11:
						// There is no UpdateVersion11. Updater(11) starts at UpdateVersion12,
						// after the version 11 reader has run.
						this.LoadVersion_11_to_12(profileID);
						this.Updater(11, profileID);
						break;
					case 12:
						// Versions 12 to 15 share one reader. The updater runs only for 12 to 14.
						this.LoadVersion_12_to_15(profileID);
						this.Updater(12, profileID);
						break;
					case 13:
						this.LoadVersion_12_to_15(profileID);
						this.Updater(13, profileID);
						break;
					case 14:
						this.LoadVersion_12_to_15(profileID);
						this.Updater(14, profileID);
						break;
					case 15:
						// The current version is read as is: no backup, no migration and no save.
						this.LoadVersion_12_to_15(profileID);
						break;
					default:
						// Delete ends with ResetToDefaults, so the slot is left empty in memory as
						// well as in storage.
						this.Delete(index);
						break;
					}
					// Runs after any migration so the final car list is checked. The names that
					// remain must be accepted by VFactory.IsValidCarName.
					this.validateCarlist();
				}
				// Runs even when the slot has no saved data, so the factory points at the
				// requested slot for a new game.
				VFactory.Instance.Profile = this.GetProfileID(index);
				this.profileIndex = index;
			} catch (Exception ex) {
				Debug.LogException(ex);
			}
		}
		/// <summary>
		/// Pushes the loaded state out to the running game: input keymaps, display settings,
		/// headlight options, audio volumes, the player's active car and the race manager. The race
		/// unlocks at the end are skipped in debug mode.
		/// </summary>
		public void Apply() {
			PlayerController.ApplySaveData();
			Profile.VisualQualitySettings.Apply();
			// Both headlight flags depend on where the current level sits among the quality names.
			// With 6 levels (0–5), level 5 gives shadows on and optimisation off, level 4 gives
			// both on, and level 3 gives shadows off and optimisation on.
			VFactory.Instance.headLightShadows = (Profile.VisualQualitySettings.currentQualityLevel >= QualitySettings.names.Length - 2);
			VFactory.Instance.headLightOptim = (Profile.VisualQualitySettings.currentQualityLevel < QualitySettings.names.Length - 1);
			AudioManager.Instance.Volume = Profile.volume;
			AudioManager.Instance.SFXVolume = Profile.sfxVolume;
			AudioManager.Instance.MenuMusicVolume = Profile.menuMusicVolume;
			AudioManager.Instance.RaceMusicVolume = Profile.raceMusicVolume;
			// The player's current car is removed before the saved one is chosen. With an empty
			// car list the player is left without a car.
			GM.Instance.Player.RemoveCar("");
			if (this.carList != null && this.carList.Count > 0) {
				// ActiveCar may be an empty string if Save found no current car. SetActiveCar
				// receives that name as is.
				GM.Instance.Player.SetActiveCar(this.ActiveCar, false, null, null, true);
			}
			// Initialised after the car is set, with the same player object.
			RaceManager.Instance.Init(GM.Instance.Player);
			if (!this.debugMode) {
				// These five races are unlocked on every Apply outside debug mode, whatever the
				// profile holds.
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "Redland", "TimeLap");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "BoodjaLake400", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "BoodjaLake800", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.TIME, "BoodjaLake1600", "TimeLap_Drag");
				RaceManager.Instance.UnlockRace(Race.Mode.SPEED, "BulletRun", "HitTheSpeed");
			}
		}
		/// <summary>
		/// Resets memory to new-game values for the index, then writes them with Save(-1), which
		/// targets the slot ResetToDefaults just selected. Save returns without writing while the
		/// player is busy.
		/// </summary>
		public void CreateProfile(int index) {
			this.ResetToDefaults(index);
			this.Save(-1);
		}
		/// <summary>
		/// Removes a slot's cars, item keys and settings, writes the store, and resets memory to
		/// defaults for that index. The explicit key list is followed by DeleteAllWithPrefix, which
		/// removes any remaining key that starts with the slot prefix.
		/// </summary>
		public void Delete(int index) {
			string profileID = this.GetProfileID(index);
			// This must run before the ".carlist" key is deleted, because RemoveSavedCars reads
			// the car list from storage.
			this.RemoveSavedCars(index);
			// Deletes every key named in the slot's ".items" value, then ".items" itself.
			this.RemoveSavedItems(index, "items");
			this.saveManager.DeleteKey(profileID + ".version");
			this.saveManager.DeleteKey(profileID + ".name");
			this.saveManager.DeleteKey(profileID + ".gender");
			this.saveManager.DeleteKey(profileID + ".garageCounter");
			this.saveManager.DeleteKey(profileID + ".maxNumberOfCars");
			this.saveManager.DeleteKey(profileID + ".driveCamera");
			this.saveManager.DeleteKey(profileID + ".skill");
			this.saveManager.DeleteKey(profileID + ".skillpoints");
			this.saveManager.DeleteKey(profileID + ".racepoints");
			this.saveManager.DeleteKey(profileID + ".mechanicpoints");
			this.saveManager.DeleteKey(profileID + ".dealerpoints");
			this.saveManager.DeleteKey(profileID + ".gold");
			this.saveManager.DeleteKey(profileID + ".silver");
			this.saveManager.DeleteKey(profileID + ".bronze");
			this.saveManager.DeleteKey(profileID + ".cameraIndex");
			this.saveManager.DeleteKey(profileID + ".volume");
			this.saveManager.DeleteKey(profileID + ".sfxvolume");
			this.saveManager.DeleteKey(profileID + ".menumusicvolume");
			this.saveManager.DeleteKey(profileID + ".racemusicvolume");
			this.saveManager.DeleteKey(profileID + ".drawDistance");
			this.saveManager.DeleteKey(profileID + ".balance");
			this.saveManager.DeleteKey(profileID + ".petrolInCan");
			this.saveManager.DeleteKey(profileID + ".friends");
			this.saveManager.DeleteKey(profileID + ".beatenUpRacers");
			this.saveManager.DeleteKey(profileID + ".places");
			this.saveManager.DeleteKey(profileID + ".shifter");
			this.saveManager.DeleteKey(profileID + ".d_sensitivity");
			this.saveManager.DeleteKey(profileID + ".d_gravity");
			this.saveManager.DeleteKey(profileID + ".k_deadzone");
			this.saveManager.DeleteKey(profileID + ".j_deadzone");
			this.saveManager.DeleteKey(profileID + ".j_sensitivity");
			this.saveManager.DeleteKey(profileID + ".steering_sensitivity");
			this.saveManager.DeleteKey(profileID + ".steering_gamma");
			this.saveManager.DeleteKey(profileID + ".joystick_steering_sensitivity");
			this.saveManager.DeleteKey(profileID + ".joystick_steering_gamma");
			this.saveManager.DeleteKey(profileID + ".carlist");
			this.saveManager.DeleteKey(profileID + ".prizeCars");
			this.saveManager.DeleteKey(profileID + ".activecar");
			this.saveManager.DeleteKey(profileID + ".items");
			this.saveManager.DeleteKey(profileID + ".missionName");
			this.saveManager.DeleteKey(profileID + ".missionData");
			this.saveManager.DeleteKey(profileID + ".freeSerials");
			this.saveManager.DeleteKey(profileID + ".serialCounter");
			this.saveManager.DeleteKey(profileID + ".factoryVersion");
			this.saveManager.DeleteKey(profileID + ".currentQualityLevel");
			this.saveManager.DeleteKey(profileID + ".currentResolutionWidth");
			this.saveManager.DeleteKey(profileID + ".currentResolutionHeight");
			this.saveManager.DeleteKey(profileID + ".currentAntialiasLevel");
			this.saveManager.DeleteKey(profileID + ".vSyncToggle");
			this.saveManager.DeleteKey(profileID + ".keymaps");
			this.saveManager.DeleteKey(profileID + ".useHShift");
			this.saveManager.DeleteKey(profileID + ".directSteering");
			this.saveManager.DeleteKey(profileID + ".parkingExpansion");
			this.saveManager.DeleteKey(profileID + ".showedRevision");
			string carListText = this.saveManager.GetString(profileID + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				string[] carNames = carListText.Split(new char[]
				{
					','
				});
				if (carNames != null && carNames.Length != 0) {
					for (int i = 0; i < carNames.Length; i++) {
						string name = carNames[i];
						VFactory.Instance.DeleteCar(name);
					}
				}
			}
			// Each best result lives under its own key named in ".results". Those keys go first,
			// then the index key.
			string resultsText = this.saveManager.GetString(profileID + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				string[] resultKeys = resultsText.Split(new char[]
				{
					','
				});
				if (resultKeys != null && resultKeys.Length != 0) {
					for (int i = 0; i < resultKeys.Length; i++) {
						string resultKey = resultKeys[i];
						this.saveManager.DeleteKey(profileID + "." + resultKey);
					}
				}
			}
			this.saveManager.DeleteKey(profileID + ".results");
			// With prefix "p2." this also clears part records such as "p2.17" and parking keys
			// such as "p2.parking.garage".
			this.saveManager.DeleteAllWithPrefix(profileID + ".");
			// The deletions are written to storage before the in-memory state is reset.
			this.saveManager.Save();
			this.ResetToDefaults(index);
		}
		/// <summary>
		/// Clears every key in the store, including the global build, language and selection keys.
		/// It then selects slot 1 with new-game values and names it "EMPTY" in memory only; nothing
		/// is saved.
		/// </summary>
		public void DeleteAll() {
			this.saveManager.DeleteAll();
			this.profileIndex = 1;
			this.ResetToDefaults(this.profileIndex);
			this.Name = "EMPTY";
		}
		/// <summary>
		/// Reloads the currently selected slot.
		/// </summary>
		public void Load() {
			this.LoadProfile(this.profileIndex);
		}
		/// <summary>
		/// The steps run cumulatively: from=2 runs UpdateVersion2 through UpdateVersion15, and
		/// from=14 runs only UpdateVersion15. The numbering skips 11, so both 10 and 11 continue at
		/// UpdateVersion12. A backup is taken first, and the final Save stamps version 15.
		/// </summary>
		private void Updater(int from, string id) {
			// The backup suffix is built from the source version, for example ".v7" when migrating
			// a version 7 save.
			this.saveManager.Backup(string.Format(".v{0}", from), from);
			// Set before the steps because several of them create parts through VFactory, and
			// those parts must be filed under this slot's id.
			VFactory.Instance.Profile = id;
			if (from <= 1) {
				this.UpdateVersion1(id);
			}
			if (from <= 2) {
				this.UpdateVersion2(id);
			}
			if (from <= 3) {
				this.UpdateVersion3(id);
			}
			if (from <= 4) {
				this.UpdateVersion4(id);
			}
			if (from <= 5) {
				this.UpdateVersion5(id);
			}
			if (from <= 6) {
				this.UpdateVersion6(id);
			}
			if (from <= 7) {
				this.UpdateVersion7(id);
			}
			if (from <= 8) {
				this.UpdateVersion8(id);
			}
			if (from <= 9) {
				this.UpdateVersion9(id);
			}
			if (from <= 10) {
				this.UpdateVersion10(id);
			}
			if (from <= 11) {
				this.UpdateVersion12(id);
			}
			if (from <= 12) {
				this.UpdateVersion13(id);
			}
			if (from <= 13) {
				this.UpdateVersion14(id);
			}
			if (from <= 14) {
				this.UpdateVersion15(id);
			}
			// Save(-1) targets profileIndex, which ResetToDefaults set to the loaded slot at the
			// start of LoadProfile. It writes nothing while the player is busy.
			this.Save(-1);
		}
		/// <summary>
		/// Rebuilds carList from storage instead of trusting memory, then deletes each car from
		/// VFactory and from GM. The loop runs from the end because DeleteCar removes each name
		/// from this same list. If the stored list is empty, carList is left null.
		/// </summary>
		private void RemoveSavedCars(int index) {
			string profileID = this.GetProfileID(index);
			this.carList = null;
			string carListText = this.saveManager.GetString(profileID + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			if (this.carList != null) {
				for (int i = this.carList.Count - 1; i >= 0; i--) {
					string name = this.carList[i];
					this.DeleteCar(name);
					GM.Instance.RemoveCar(name, false);
				}
			}
			this.saveManager.DeleteKey(profileID + ".carlist");
			this.saveManager.DeleteKey(profileID + ".activecar");
		}
		/// <summary>
		/// The stored value lists complete storage keys, which are deleted exactly as written,
		/// without adding the slot prefix. The list key itself is deleted afterwards.
		/// </summary>
		private void RemoveSavedItems(int index, string name) {
			string profileID = this.GetProfileID(index);
			string itemKeysText = this.saveManager.GetString(profileID + "." + name, "");
			if (itemKeysText.Length > 0) {
				string[] itemKeys = itemKeysText.Split(new char[]
				{
					','
				});
				if (itemKeys != null && itemKeys.Length != 0) {
					for (int i = 0; i < itemKeys.Length; i++) {
						string key = itemKeys[i];
						this.saveManager.DeleteKey(key);
					}
				}
			}
			this.saveManager.DeleteKey(profileID + "." + name);
		}
		/// <summary>
		/// Returns false for a name already in the list, so this path never adds a duplicate.
		/// carList must not be null.
		/// </summary>
		public bool AddCar(string name) {
			if (!this.carList.Contains(name)) {
				this.carList.Add(name);
				return true;
			}
			return false;
		}
		/// <summary>
		/// Adds the place once. Repeated calls with the same name change nothing.
		/// </summary>
		public void Discover(string place) {
			if (!this.places.Contains(place)) {
				this.places.Add(place);
			}
		}
		public bool IsDiscovered(string place) {
			return this.places.Contains(place);
		}
		/// <summary>
		/// The finally block removes the name and clears ActiveCar when it matched, even if
		/// VFactory throws. The exception still propagates to the caller.
		/// </summary>
		public void DeleteCar(string name) {
			if (this.carList.Contains(name)) {
				try {
					VFactory.Instance.DeleteCar(name);
				} finally {
					this.carList.Remove(name);
					if (this.ActiveCar == name) {
						this.ActiveCar = "";
					}
				}
			}
		}
		/// <summary>
		/// Two sizes are rejected outright. Otherwise a mode passes when its width is at least 1280
		/// and its aspect ratio is at most 2.4, or when it is exactly 1024x768. Examples: 1920x1080
		/// (1.78) passes, 3440x1440 (2.39) passes, 3840x1080 (3.56) fails, and 1152x864 fails on
		/// width.
		/// </summary>
		public static bool IsResolutionSupported(Resolution r) {
			if ((r.width == 2048 && r.height == 1152) || (r.width == 1344 && r.height == 756)) {
				return false;
			}
			float aspectRatio = (float)r.width / (float)r.height;
			return (aspectRatio <= 2.4f && r.width >= 1280) || (r.width == 1024 && r.height == 768);
		}
		/// <summary>
		/// Deletes the stored record for each number in the factory's free serial list under the
		/// current slot. Example: free serials "12,15,x" on slot 1 delete "p1.12" and "p1.15" if
		/// present, and "x" is skipped because it does not parse.
		/// </summary>
		public void CleanupSerials() {
			string freeSerials = VFactory.Instance.FreeSerials;
			if (freeSerials.Length > 0) {
				string[] freeSerialList = freeSerials.Split(new char[]
				{
					','
				});
				for (int i = 0; i < freeSerialList.Length; i++) {
					string s = freeSerialList[i];
					int serial = 0;
					if (int.TryParse(s, out serial)) {
						string key = string.Format("{0}.{1}", this.GetProfileID(-1), serial);
						if (this.saveManager.HasKey(key)) {
							this.saveManager.DeleteKey(key);
						}
					}
				}
			}
		}
		/// <summary>
		/// Walks from the end so that RemoveAt does not shift entries still to be visited. Names
		/// VFactory rejects are also removed from parking.
		/// </summary>
		private void validateCarlist() {
			for (int i = this.carList.Count - 1; i >= 0; i--) {
				if (!VFactory.IsValidCarName(this.carList[i])) {
					ParkingManager.Instance.RemoveCar(this.carList[i]);
					this.carList.RemoveAt(i);
				}
			}
		}
		/// <summary>
		/// Uses the counter, then increments it. With customBoxId 3 the new key is "customBox.3"
		/// and the counter becomes 4.
		/// </summary>
		public void CreateStorageBox(string title) {
			this.customBoxes[string.Format("customBox.{0}", this.customBoxId++)] = title;
		}
		/// <summary>
		/// Ids without the "customBox." prefix are ignored, and so is an id that is not in the
		/// dictionary.
		/// </summary>
		public void DeleteStorageBox(string boxId) {
			if (!boxId.StartsWith("customBox.")) {
				return;
			}
			if (this.customBoxes.ContainsKey(boxId)) {
				this.customBoxes.Remove(boxId);
			}
		}
		/// <summary>
		/// An unknown id, or a null dictionary, gets the localised default title for a new box.
		/// </summary>
		public string GetCustomBoxTitle(string boxId) {
			if (this.customBoxes != null && this.customBoxes.ContainsKey(boxId)) {
				return this.customBoxes[boxId];
			}
			return "notepad.box.new".i18n();
		}
		/// <summary>
		/// Reader for version 1. It returns at once when there is no player, which leaves the reset
		/// values. It reads basic stats, audio, controls and quality, but no resolution, mission
		/// data, parking or best results. raceList is filled only for the updaters to use.
		/// </summary>
		private void LoadVersion1(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			// The factory is reset before serial state is read back into it, so parts from the
			// previously loaded slot do not remain.
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			// Volumes fall back to 0 when their key is missing, not to the reset values.
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.petrolInCan = this.saveManager.GetFloat(id + ".petrolInCan", 0f);
			// The list is cleared, then replaced by a new list when text exists. When the text is
			// empty, the cleared list stays.
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			// The player's cars are removed. Apply later puts the active car back.
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			// Old saves keep loose items as a key list here. UpdateVersion3 moves the stored key's
			// value into the garage.
			this.items = this.saveManager.GetString(id + ".items", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			// Only the result keys are read here. UpdateVersion4 converts their text records and
			// fills bestResults.
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
		}
		/// <summary>
		/// Walks every part key from 1 to the stored serial counter and, for a fixed set of part
		/// names whose text record has "brand=None", replaces that brand with the one given in the
		/// call. Each call receives the text as first read, and since each checks a different name,
		/// at most one of them writes for a given record.
		/// </summary>
		private void UpdateVersion1(string id) {
			if (this.saveManager.HasKey(id + ".serialCounter")) {
				int serialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
				// Serials start at 1. With serialCounter 3, keys "p1.1", "p1.2" and "p1.3" are
				// checked, and missing ones are skipped.
				for (int i = 1; i < serialCounter + 1; i++) {
					string partKey = string.Format("{0}.{1}", id, i.ToString());
					if (this.saveManager.HasKey(partKey)) {
						string partText = this.saveManager.GetString(partKey, "");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=Supercharger_low"
						}, "brand=None", "brand=Euroa1");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=Supercharger_normal"
						}, "brand=None", "brand=Euroa1");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=Supercharger_tower"
						}, "brand=None", "brand=Euroa2");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=Dashboard_Racing"
						}, "brand=None", "brand=Euroa1");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=AirFilter_Racing"
						}, "brand=None", "brand=Euroa2");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=BatteryCharge_Gauge_Racing"
						}, "brand=None", "brand=Euroa1");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=BatteryLevel_Gauge_Racing"
						}, "brand=None", "brand=Euroa1");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=FuelLevel_Gauge_Racing"
						}, "brand=None", "brand=Euroa1");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=OilTemp_Gauge_Racing"
						}, "brand=None", "brand=Euroa1");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=RPM_Gauge_Racing"
						}, "brand=None", "brand=Euroa1");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=Speedometer_Gauge_Racing"
						}, "brand=None", "brand=Euroa1");
						this.UpdateVComp(partKey, partText, new string[]
						{
							"brand=None",
							"name=WaterTemp_Gauge_Racing"
						}, "brand=None", "brand=Euroa1");
					}
				}
			}
		}
		/// <summary>
		/// Writes only when every token in matching occurs somewhere in the text. Replace then
		/// changes every occurrence of replaceFrom in the record. Example:
		/// "id=Supercharger\nbrand=None\nname=Supercharger_low" matches both tokens, and its brand
		/// line is rewritten.
		/// </summary>
		private void UpdateVComp(string idx, string vcomp, string[] matching, string replaceFrom, string replaceTo) {
			for (int i = 0; i < matching.Length; i++) {
				string token = matching[i];
				if (!vcomp.Contains(token)) {
					return;
				}
			}
			this.saveManager.SetString(idx, vcomp.Replace(replaceFrom, replaceTo));
		}
		/// <summary>
		/// Reader for version 11. Compared with the version 9–10 reader it adds the cockpit field
		/// of view, the target frame rate, and the custom storage boxes with their counter. The
		/// order matters: the car list and factory serials are read before ParkingManager.Load, and
		/// time is read before LastMissionTime, which falls back to it.
		/// </summary>
		private void LoadVersion_11_to_12(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			// Stored as a double from version 8 on, when LoadVersion8 converted it.
			Profile.time = this.saveManager.GetDouble(id + ".time", 0.0);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			this.cockpitCameraFoV = this.saveManager.GetFloat(id + ".cockpitCameraFoV", 60f);
			this.targetFPS = this.saveManager.GetInt(id + ".targetFPS", 60);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			Profile.balance = this.saveManager.GetDouble(id + ".balance", 0.0);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			// Defaults to 1, fullscreen, when the key is absent.
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.lastStorageBox = this.saveManager.GetString(id + ".lastStorageBox", "");
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.gifts.Clear();
			string giftsText = this.saveManager.GetString(id + ".gifts", "");
			if (!string.IsNullOrEmpty(giftsText)) {
				this.gifts = new List<string>(giftsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			// The joystick values fall back to the keyboard sensitivity just read when their keys
			// are missing.
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardSensitivity);
			// Steering gets the keyboard pair, whatever input device the player uses.
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			// Parking is loaded after the car list and factory serials are in place.
			ParkingManager.Instance.Load(id);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
			if (this.raceList != null) {
				for (int i = 0; i < this.raceList.Length; i++) {
					string resultKey = this.raceList[i];
					// Each race key should hold a byte array. A missing entry returns null and is
					// skipped, so the rest of the profile still loads.
					byte[] resultData = this.saveManager.GetByteArray(id + "." + resultKey, null);
					if (resultData != null && resultData.Length != 0) {
						VProp resultProp = new VProp();
						resultProp.Deserialize(resultData);
						RaceResult raceResult = new RaceResult();
						raceResult.SetProp(resultProp);
						// Stored under the key the result reports, not under the list entry it
						// came from.
						this.bestResults.Add(raceResult.Key, raceResult);
					}
				}
			}
			// Each counter falls back to the value ResetToDefaults left, which is 0.
			MissionControl.Instance.raceMissionPoints = this.saveManager.GetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			MissionControl.Instance.dealerMissionPoints = this.saveManager.GetInt(id + ".dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
			MissionControl.Instance.triggeredMissions = this.saveManager.GetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
			// When no mission time is stored, the profile time just read is used.
			MissionControl.Instance.LastMissionTime = this.saveManager.GetDouble(id + ".lastMissionTime", Profile.time);
			// Each entry reads "key:successes;fails;skips;timeouts;lastBegin;lastEnd;result", and
			// entries are joined with ',' as Save writes them.
			string completedMissionsText = this.saveManager.GetString(id + ".completedMissions", "");
			string[] completedMissionEntries = null;
			if (!string.IsNullOrEmpty(completedMissionsText)) {
				completedMissionEntries = completedMissionsText.Split(new char[]
				{
					','
				});
			}
			MissionControl.Instance.completedMissions.Clear();
			if (completedMissionEntries != null) {
				for (int i = 0; i < completedMissionEntries.Length; i++) {
					string missionEntry = completedMissionEntries[i];
					string[] entryParts = missionEntry.Split(new char[]
					{
						':'
					});
					int parsedFields = 0;
					int expectedFields = 0;
					// An entry that does not split into exactly two parts on ':' is ignored.
					if (entryParts.Length == 2) {
						string key = entryParts[0];
						string[] fields = entryParts[1].Split(new char[]
						{
							';'
						});
						// Any field not overwritten below keeps these defaults.
						Mission.SaveData value = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
						// Example: "Race1:2;1;0;0;12.5;30;3" has seven fields that all parse, so
						// it is stored with result 3.
						if (fields.Length == 7) {
							expectedFields++;
							int intField;
							if (int.TryParse(fields[0], out intField)) {
								value.successes = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[1], out intField)) {
								value.fails = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[2], out intField)) {
								value.skips = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[3], out intField)) {
								value.timeouts = intField;
								parsedFields++;
							}
							expectedFields++;
							float floatField;
							// Floats are parsed with the invariant culture, which Save writes them in.
							if (float.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out floatField)) {
								value.lastBegin = floatField;
								parsedFields++;
							}
							expectedFields++;
							if (float.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out floatField)) {
								value.lastEnd = floatField;
								parsedFields++;
							}
							expectedFields++;
							// The result must be an int from 0 to 4. A value of 7 leaves
							// parsedFields one short, so the entry is dropped.
							if (int.TryParse(fields[6], out intField) && intField >= 0 && intField <= 4) {
								parsedFields++;
								value.lastResult = (Mission.Result)intField;
							}
							// All seven fields must parse. One bad field drops the whole entry.
							if (parsedFields == expectedFields) {
								MissionControl.Instance.completedMissions[key] = value;
							}
						} else {
							value.lastResult = Mission.Result.SKIPPED;
							value.skips = 1;
							MissionControl.Instance.completedMissions[key] = value;
						}
					}
				}
			}
			// Stored as "customBox.0,Tools;customBox.1,Spares", with pairs split on ';' and then
			// on ','.
			string customBoxesText = this.saveManager.GetString(id + ".customBoxes", "");
			if (!string.IsNullOrEmpty(customBoxesText)) {
				string[] boxEntries = customBoxesText.Split(new char[]
				{
					';'
				});
				for (int i = 0; i < boxEntries.Length; i++) {
					string boxEntry = boxEntries[i];
					string[] boxFields = boxEntry.Split(new char[]
					{
						','
					});
					// A pair is kept only with exactly two fields, the "customBox." prefix and a
					// non-empty title. A title containing a comma splits into three fields and is
					// dropped.
					if (boxFields.Length == 2 && boxFields[0].StartsWith("customBox.") && boxFields[1].Length > 0) {
						this.customBoxes[boxFields[0]] = boxFields[1];
					}
				}
			}
			// Restores the counter so new boxes do not reuse ids that were saved.
			this.customBoxId = this.saveManager.GetInt(id + ".customBoxId", 0);
		}
		/// <summary>
		/// Adds a bed part to certain trucks. For each car it scans the part records, notes the
		/// frame serial and brand, the cover, any tail lights, and the body's paint, wear, dirt,
		/// rust and damage. It then creates a bed on the frame, copies those values onto it, and
		/// appends its serial to the car's part list. For the second brand this happens only when
		/// the body is a pickup, and the cover and tail lights are then moved onto the new bed.
		/// </summary>
		private void UpdateVersion12(string id) {
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (string.IsNullOrEmpty(carListText)) {
				return;
			}
			string[] carNames = carListText.Split(new char[]
			{
				','
			});
			for (int i = 0; i < carNames.Length; i++) {
				string carName = carNames[i];
				// A car's part list is stored under the slot prefix plus the car name, for example
				// "p1.MyCar".
				string carKey = string.Format("{0}.{1}", id, carName);
				string carPartsText = this.saveManager.GetString(carKey, "");
				if (!string.IsNullOrEmpty(carPartsText)) {
					string[] carParts = carPartsText.Split(new char[]
					{
						','
					});
					if (carParts.Length != 0) {
						int frameSerial = 0;
						Color paintColor = Color.white;
						float wear = 0f;
						float dirt = 0f;
						float rust = 0f;
						string frameBrand = "";
						List<float> damages = new List<float>();
						List<int> tailLightSerials = new List<int>();
						int coverSerial = 0;
						bool isNarnooPickup = false;
						for (int j = 0; j < carParts.Length; j++) {
							string partSerial = carParts[j];
							// Entries equal to the first entry of the list are not treated as part
							// serials.
							if (!(partSerial == carParts[0])) {
								string partKey = string.Format("{0}.{1}", id, partSerial);
								byte[] partData = this.saveManager.GetByteArray(partKey, null);
								// A missing record ends the scan for this car. The values found up
								// to that point are still used below.
								if (partData == null || partData.Length == 0) {
									break;
								}
								VProp partProp = new VProp();
								partProp.Deserialize(partData);
								if (partProp.GetString("id", "") == "Frame") {
									frameSerial = int.Parse(partSerial);
									frameBrand = partProp.GetString("brand", "");
								}
								if (partProp.GetString("id", "") == "Cover") {
									coverSerial = int.Parse(partSerial);
								} else {
									if (partProp.GetString("id", "") == "Body") {
										// frameBrand comes from an earlier Frame record, so a body
										// listed before its frame is not matched here.
										if (frameBrand == "Jingu" || frameBrand == "Narnoo") {
											int serial = int.Parse(partSerial);
											// The body is loaded as a live object only to read its
											// paint, wear, dirt, rust and damage. It is destroyed
											// straight after, and the continue skips the tail
											// light check for it.
											Body body = (Body)VFactory.Instance.Load(serial, null);
											if (!(body != null)) {
												continue;
											}
											// The pickup flag is set only for the second brand.
											// For the first brand a bed is added whatever the body
											// variant.
											isNarnooPickup = (frameBrand == "Narnoo" && body.bodyVariant == BodyVariant.Pickup);
											paintColor = body.PaintColor;
											wear = body.Wear;
											dirt = body.Dirt;
											rust = body.Rust;
											damages = body.Damages;
											body.materialGraph = null;
											body.chromeMG = null;
											UnityEngine.Object.Destroy(body.gameObject);
											continue;
										}
									}
									if (frameBrand == "Narnoo" && partProp.GetString("id", "") == "TailLight") {
										int tailLightSerial = int.Parse(partSerial);
										tailLightSerials.Add(tailLightSerial);
									}
								}
							}
						}
						if (frameBrand == "Jingu" && frameSerial != 0) {
							Bed bed = (Bed)VFactory.Instance.CreatePart("Bed", "Bed_normal", "Jingu");
							if (bed != null) {
								bed.parentSerial = frameSerial;
								bed.PaintColor = paintColor;
								bed.Dirt = dirt;
								bed.Wear = wear;
								bed.Rust = rust;
								// Damages come in groups of four: x, y, z and amount. A list of 8
								// values gives two AddDamage calls, while 6 values is not a
								// multiple of 4 and adds no damage.
								if (damages.Count > 0 && damages.Count % 4 == 0) {
									for (int k = 0; k < damages.Count; k += 4) {
										Vector3 pos = new Vector3(damages[k], damages[k + 1], damages[k + 2]);
										bed.AddDamage(pos, damages[k + 3]);
									}
								}
								VProp bedProp = bed.GetProp();
								// The bed is saved under its new serial and appended to the car's
								// part list, then its scene object is destroyed, so only the
								// stored record remains.
								this.saveManager.SetByteArray(string.Format("{0}.{1}", id, bed.serial.ToString()), bedProp.Serialize());
								carPartsText = string.Format("{0},{1}", carPartsText, bed.serial.ToString());
								this.saveManager.SetString(carKey, carPartsText);
								bed.materialGraph = null;
								UnityEngine.Object.Destroy(bed.gameObject);
							}
						} else if (isNarnooPickup && frameSerial != 0) {
							Bed bed = (Bed)VFactory.Instance.CreatePart("Bed", "Bed_normal", "Narnoo");
							if (bed != null) {
								bed.parentSerial = frameSerial;
								// The cover's parent serial is rewritten to the new bed, so the
								// cover mounts on the bed.
								if (coverSerial != 0) {
									string coverKey = string.Format("{0}.{1}", id, coverSerial);
									byte[] coverData = this.saveManager.GetByteArray(coverKey, null);
									if (coverData == null || coverData.Length == 0) {
										break;
									}
									VProp coverProp = new VProp();
									coverProp.Deserialize(coverData);
									coverProp.SetInt("parentSerial", bed.serial);
									this.saveManager.SetByteArray(coverKey, coverProp.Serialize());
								}
								// Each collected tail light is moved onto the bed in the same way.
								foreach (int tailLightSerial in tailLightSerials) {
									string tailLightKey = string.Format("{0}.{1}", id, tailLightSerial);
									byte[] tailLightData = this.saveManager.GetByteArray(tailLightKey, null);
									if (tailLightData == null) {
										break;
									}
									if (tailLightData.Length == 0) {
										break;
									}
									VProp tailLightProp = new VProp();
									tailLightProp.Deserialize(tailLightData);
									tailLightProp.SetInt("parentSerial", bed.serial);
									this.saveManager.SetByteArray(tailLightKey, tailLightProp.Serialize());
								}
								bed.PaintColor = paintColor;
								bed.Dirt = dirt;
								bed.Wear = wear;
								bed.Rust = rust;
								if (damages.Count > 0 && damages.Count % 4 == 0) {
									for (int l = 0; l < damages.Count; l += 4) {
										Vector3 pos = new Vector3(damages[l], damages[l + 1], damages[l + 2]);
										bed.AddDamage(pos, damages[l + 3]);
									}
								}
								VProp bedProp = bed.GetProp();
								this.saveManager.SetByteArray(string.Format("{0}.{1}", id, bed.serial.ToString()), bedProp.Serialize());
								carPartsText = string.Format("{0},{1}", carPartsText, bed.serial.ToString());
								this.saveManager.SetString(carKey, carPartsText);
								bed.materialGraph = null;
								UnityEngine.Object.Destroy(bed.gameObject);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Applies damage groups of x, y, z and amount to a bed. damages.Count must be a multiple
		/// of 4.
		/// </summary>
		private void AddBedDamage(Bed bed, List<float> damages) {
			for (int i = 0; i < damages.Count; i += 4) {
				Vector3 pos = new Vector3(damages[i], damages[i + 1], damages[i + 2]);
				bed.AddDamage(pos, damages[i + 3]);
			}
		}
		/// <summary>
		/// Reader for versions 12 to 15, which is what current saves use. It is the version 11
		/// reader plus the atmosphere flag and the joystick wheel rotation. Like the others, it
		/// returns without reading when there is no player and leaves the reset values in place.
		/// </summary>
		private void LoadVersion_12_to_15(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			Profile.time = this.saveManager.GetDouble(id + ".time", 0.0);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			this.cockpitCameraFoV = this.saveManager.GetFloat(id + ".cockpitCameraFoV", 60f);
			this.targetFPS = this.saveManager.GetInt(id + ".targetFPS", 60);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			Profile.balance = this.saveManager.GetDouble(id + ".balance", 0.0);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.lastStorageBox = this.saveManager.GetString(id + ".lastStorageBox", "");
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.gifts.Clear();
			string giftsText = this.saveManager.GetString(id + ".gifts", "");
			if (!string.IsNullOrEmpty(giftsText)) {
				this.gifts = new List<string>(giftsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			// Stored as 1 or 0. A missing key reads as off.
			Profile.VisualQualitySettings.atmosphere = (this.saveManager.GetInt(id + ".atmosphere", 0) == 1);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardSensitivity);
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			// Falls back to 180 degrees, the same value ResetControlsValues sets.
			this.joyMaxSteeringWheelRotation = this.saveManager.GetFloat(id + ".joystick_steering_maxrotation", 180f);
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			// Loaded after the car list and the factory's serial state are set, as in the other
			// readers.
			ParkingManager.Instance.Load(id);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
			if (this.raceList != null) {
				for (int i = 0; i < this.raceList.Length; i++) {
					string resultKey = this.raceList[i];
					byte[] resultData = this.saveManager.GetByteArray(id + "." + resultKey, null);
					if (resultData != null && resultData.Length != 0) {
						VProp resultProp = new VProp();
						resultProp.Deserialize(resultData);
						RaceResult raceResult = new RaceResult();
						raceResult.SetProp(resultProp);
						this.bestResults.Add(raceResult.Key, raceResult);
					}
				}
			}
			MissionControl.Instance.raceMissionPoints = this.saveManager.GetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			MissionControl.Instance.dealerMissionPoints = this.saveManager.GetInt(id + ".dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
			MissionControl.Instance.triggeredMissions = this.saveManager.GetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
			// Uses the profile time read above as its fallback.
			MissionControl.Instance.LastMissionTime = this.saveManager.GetDouble(id + ".lastMissionTime", Profile.time);
			string completedMissionsText = this.saveManager.GetString(id + ".completedMissions", "");
			string[] completedMissionEntries = null;
			if (!string.IsNullOrEmpty(completedMissionsText)) {
				completedMissionEntries = completedMissionsText.Split(new char[]
				{
					','
				});
			}
			MissionControl.Instance.completedMissions.Clear();
			if (completedMissionEntries != null) {
				for (int i = 0; i < completedMissionEntries.Length; i++) {
					string missionEntry = completedMissionEntries[i];
					string[] entryParts = missionEntry.Split(new char[]
					{
						':'
					});
					int parsedFields = 0;
					int expectedFields = 0;
					if (entryParts.Length == 2) {
						string key = entryParts[0];
						string[] fields = entryParts[1].Split(new char[]
						{
							';'
						});
						Mission.SaveData value = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
						if (fields.Length == 7) {
							expectedFields++;
							int intField;
							if (int.TryParse(fields[0], out intField)) {
								value.successes = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[1], out intField)) {
								value.fails = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[2], out intField)) {
								value.skips = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[3], out intField)) {
								value.timeouts = intField;
								parsedFields++;
							}
							expectedFields++;
							float floatField;
							if (float.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out floatField)) {
								value.lastBegin = floatField;
								parsedFields++;
							}
							expectedFields++;
							if (float.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out floatField)) {
								value.lastEnd = floatField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[6], out intField) && intField >= 0 && intField <= 4) {
								parsedFields++;
								value.lastResult = (Mission.Result)intField;
							}
							if (parsedFields == expectedFields) {
								MissionControl.Instance.completedMissions[key] = value;
							}
						} else {
							value.lastResult = Mission.Result.SKIPPED;
							value.skips = 1;
							MissionControl.Instance.completedMissions[key] = value;
						}
					}
				}
			}
			string customBoxesText = this.saveManager.GetString(id + ".customBoxes", "");
			if (!string.IsNullOrEmpty(customBoxesText)) {
				string[] boxEntries = customBoxesText.Split(new char[]
				{
					';'
				});
				for (int i = 0; i < boxEntries.Length; i++) {
					string boxEntry = boxEntries[i];
					string[] boxFields = boxEntry.Split(new char[]
					{
						','
					});
					if (boxFields.Length == 2 && boxFields[0].StartsWith("customBox.") && boxFields[1].Length > 0) {
						this.customBoxes[boxFields[0]] = boxFields[1];
					}
				}
			}
			// Restores the box counter so CreateStorageBox continues after the saved ids.
			this.customBoxId = this.saveManager.GetInt(id + ".customBoxId", 0);
		}
		/// <summary>
		/// The same bed conversion as UpdateVersion12, for a third frame brand where only pickup
		/// bodies get a bed. The cover and tail lights of such a car are moved onto the bed, and
		/// the bed takes the body's paint, wear, dirt, rust and damage.
		/// </summary>
		private void UpdateVersion13(string id) {
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (string.IsNullOrEmpty(carListText)) {
				return;
			}
			string[] carNames = carListText.Split(new char[]
			{
				','
			});
			for (int i = 0; i < carNames.Length; i++) {
				string carName = carNames[i];
				string carKey = string.Format("{0}.{1}", id, carName);
				string carPartsText = this.saveManager.GetString(carKey, "");
				if (!string.IsNullOrEmpty(carPartsText)) {
					string[] carParts = carPartsText.Split(new char[]
					{
						','
					});
					if (carParts.Length != 0) {
						int frameSerial = 0;
						Color paintColor = Color.white;
						float wear = 0f;
						float dirt = 0f;
						float rust = 0f;
						string frameBrand = "";
						List<float> damages = new List<float>();
						List<int> tailLightSerials = new List<int>();
						int coverSerial = 0;
						bool isWanjaPickup = false;
						for (int j = 0; j < carParts.Length; j++) {
							string partSerial = carParts[j];
							if (!(partSerial == carParts[0])) {
								string partKey = string.Format("{0}.{1}", id, partSerial);
								byte[] partData = this.saveManager.GetByteArray(partKey, null);
								if (partData == null || partData.Length == 0) {
									break;
								}
								VProp partProp = new VProp();
								partProp.Deserialize(partData);
								if (partProp.GetString("id", "") == "Frame") {
									frameSerial = int.Parse(partSerial);
									frameBrand = partProp.GetString("brand", "");
								}
								if (partProp.GetString("id", "") == "Cover") {
									coverSerial = int.Parse(partSerial);
								} else {
									// The body is handled only when the frame's brand was already
									// known from an earlier Frame record.
									if (partProp.GetString("id", "") == "Body" && frameBrand == "Wanja") {
										int serial = int.Parse(partSerial);
										Body body = (Body)VFactory.Instance.Load(serial, null);
										if (body != null) {
											isWanjaPickup = (frameBrand == "Wanja" && body.bodyVariant == BodyVariant.Pickup);
											paintColor = body.PaintColor;
											wear = body.Wear;
											dirt = body.Dirt;
											rust = body.Rust;
											damages = body.Damages;
											body.materialGraph = null;
											body.chromeMG = null;
											UnityEngine.Object.Destroy(body.gameObject);
										}
									} else if (frameBrand == "Wanja" && partProp.GetString("id", "") == "TailLight") {
										int tailLightSerial = int.Parse(partSerial);
										tailLightSerials.Add(tailLightSerial);
									}
								}
							}
						}
						// A bed is created only for a pickup body on a known frame.
						if (isWanjaPickup && frameSerial != 0) {
							Bed bed = (Bed)VFactory.Instance.CreatePart("Bed", "Bed_normal", "Wanja");
							if (bed != null) {
								bed.parentSerial = frameSerial;
								if (coverSerial != 0) {
									string coverKey = string.Format("{0}.{1}", id, coverSerial);
									byte[] coverData = this.saveManager.GetByteArray(coverKey, null);
									if (coverData == null || coverData.Length == 0) {
										break;
									}
									VProp coverProp = new VProp();
									coverProp.Deserialize(coverData);
									coverProp.SetInt("parentSerial", bed.serial);
									this.saveManager.SetByteArray(coverKey, coverProp.Serialize());
								}
								foreach (int tailLightSerial in tailLightSerials) {
									string tailLightKey = string.Format("{0}.{1}", id, tailLightSerial);
									byte[] tailLightData = this.saveManager.GetByteArray(tailLightKey, null);
									if (tailLightData == null) {
										break;
									}
									if (tailLightData.Length == 0) {
										break;
									}
									VProp tailLightProp = new VProp();
									tailLightProp.Deserialize(tailLightData);
									tailLightProp.SetInt("parentSerial", bed.serial);
									this.saveManager.SetByteArray(tailLightKey, tailLightProp.Serialize());
								}
								bed.PaintColor = paintColor;
								bed.Dirt = dirt;
								bed.Wear = wear;
								bed.Rust = rust;
								if (damages.Count > 0 && damages.Count % 4 == 0) {
									for (int k = 0; k < damages.Count; k += 4) {
										Vector3 pos = new Vector3(damages[k], damages[k + 1], damages[k + 2]);
										bed.AddDamage(pos, damages[k + 3]);
									}
								}
								VProp bedProp = bed.GetProp();
								this.saveManager.SetByteArray(string.Format("{0}.{1}", id, bed.serial.ToString()), bedProp.Serialize());
								carPartsText = string.Format("{0},{1}", carPartsText, bed.serial.ToString());
								this.saveManager.SetString(carKey, carPartsText);
								bed.materialGraph = null;
								UnityEngine.Object.Destroy(bed.gameObject);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Derived from the stored quality level, not the in-memory one: a stored level of 2 turns
		/// atmosphere on and 1 turns it off. The Save at the end of Updater then writes
		/// ".atmosphere".
		/// </summary>
		private void UpdateVersion14(string id) {
			Profile.VisualQualitySettings.atmosphere = (this.saveManager.GetInt(id + ".currentQualityLevel", 0) > 1);
		}
		/// <summary>
		/// For a convertible body of one brand that carries one of three roof air intakes, the
		/// intake is detached. Its parent serial becomes 0, its serial is appended to the garage
		/// storage list, and it is removed from the car's part list. ParkingManager then reloads so
		/// the garage in memory shows the intake.
		/// </summary>
		private void UpdateVersion15(string id) {
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (string.IsNullOrEmpty(carListText)) {
				return;
			}
			string[] carNames = carListText.Split(new char[]
			{
				','
			});
			for (int i = 0; i < carNames.Length; i++) {
				string carName = carNames[i];
				List<string> airIntakes = new List<string> {
					"RoofIntake_small",
					"RoofIntake_medium",
					"RoofIntake_large"
				};
				string carKey = string.Format("{0}.{1}", id, carName);
				string carPartsText = this.saveManager.GetString(carKey, "");
				if (!string.IsNullOrEmpty(carPartsText)) {
					string[] carParts = carPartsText.Split(new char[]
					{
						','
					});
					if (carParts.Length != 0) {
						int roofIntakeSerial = 0;
						bool isKanjiConvertible = false;
						for (int j = 0; j < carParts.Length; j++) {
							string partSerial = carParts[j];
							if (!(partSerial == carParts[0])) {
								string partKey = string.Format("{0}.{1}", id, partSerial);
								byte[] partData = this.saveManager.GetByteArray(partKey, null);
								if (partData == null || partData.Length == 0) {
									break;
								}
								VProp partProp = new VProp();
								partProp.Deserialize(partData);
								// An air intake counts only when its name is one of the three roof
								// intakes. The last one found in the list wins.
								if (partProp.GetString("id", "") == "AirIntake" && airIntakes.Contains(partProp.GetString("name", ""))) {
									roofIntakeSerial = int.Parse(partSerial);
								} else if (partProp.GetString("id", "") == "Body") {
									string bodyBrand = partProp.GetString("brand", "");
									string bodyName = partProp.GetString("name", "");
									// A car is converted only when its body has both this brand
									// and this exact model name.
									if (bodyBrand == "Kanji" && bodyName == "Chassis_SE_convertible") {
										isKanjiConvertible = true;
									}
								}
							}
						}
						if (isKanjiConvertible && roofIntakeSerial != 0) {
							string roofIntakeKey = string.Format("{0}.{1}", id, roofIntakeSerial);
							byte[] roofIntakeData = this.saveManager.GetByteArray(roofIntakeKey, null);
							if (roofIntakeData == null || roofIntakeData.Length == 0) {
								break;
							}
							VProp roofIntakeProp = new VProp();
							roofIntakeProp.Deserialize(roofIntakeData);
							// A parent serial of 0 detaches the part from the car.
							roofIntakeProp.SetInt("parentSerial", 0);
							this.saveManager.SetByteArray(string.Format("{0}.{1}", id, roofIntakeSerial.ToString()), roofIntakeProp.Serialize());
							string garageKey = string.Format("{0}.{1}", id, "parking.garage");
							byte[] garageData = this.saveManager.GetByteArray(garageKey, null);
							if (garageData == null || garageData.Length == 0) {
								break;
							}
							VProp garageProp = new VProp();
							garageProp.Deserialize(garageData);
							string storage = garageProp.GetString("storage", "");
							// Example: storage "12,15" becomes "12,15,40" for intake serial 40.
							storage += string.Format(",{0}", roofIntakeSerial);
							garageProp.SetString("storage", storage);
							this.saveManager.SetByteArray(garageKey, garageProp.Serialize());
							// The part list is re-joined without the intake's serial. If the
							// serial was not in the list, the stored list is left as it was.
							List<string> partList = new List<string>(carPartsText.Split(",".ToCharArray()));
							if (partList.Contains(roofIntakeSerial.ToString())) {
								partList.Remove(roofIntakeSerial.ToString());
								string partListText = string.Join(",", partList.ToArray());
								this.saveManager.SetString(carKey, partListText);
							}
						}
					}
				}
			}
			// Reloaded because the garage record changed directly in storage.
			ParkingManager.Instance.Load(id);
		}
		/// <summary>
		/// Reader for version 2. It is the version 1 reader plus prize cars and digital axis
		/// gravity, which goes straight into Rewired through its property.
		/// </summary>
		private void LoadVersion2(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.petrolInCan = this.saveManager.GetFloat(id + ".petrolInCan", 0f);
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			// Only this reader restores gravity. Later readers leave it to the
			// DigitalAxisSensitivity side effect.
			Profile.DigitalAxisGravity = this.saveManager.GetFloat(id + ".d_gravity", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			this.items = this.saveManager.GetString(id + ".items", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
		}
		/// <summary>
		/// Resets controls to the current defaults, turns the old resolution index into a stored
		/// width and height, and rewrites racer display names in beatenUpRacers as lowercase ids.
		/// </summary>
		private void UpdateVersion2(string id) {
			this.showedRevision = 0;
			this.ResetControlsValues();
			// An index into the list of supported modes. A missing key reads as 0, the first such
			// mode.
			int oldResolutionIndex = this.saveManager.GetInt(id + ".currentResolutionNumber", 0);
			Resolution[] resolutions = Screen.resolutions;
			int num = 0;
			for (int i = 0; i < resolutions.Length; i++) {
				Resolution r = resolutions[i];
				// The old index counted supported modes other than 1024x768.
				if (Profile.IsResolutionSupported(r) && !(r.width == 1024 && r.height == 768)) {
					// Example: if the supported modes other than 1024x768 are 1280x720 and
					// 1920x1080, index 1 selects 1920x1080. An index past the end leaves the reset
					// values.
					if (num == oldResolutionIndex) {
						Profile.VisualQualitySettings.currentScreenWidth = r.width;
						Profile.VisualQualitySettings.currentScreenHeight = r.height;
						break;
					}
					num++;
				}
			}
			// The old index key is removed once it has been converted.
			this.saveManager.DeleteKey(id + ".currentResolutionNumber");
			// Each known display name is replaced with its id. Names not listed keep their text.
			for (num = 0; num < this.beatenUpRacers.Count; num++) {
				string racerName = this.beatenUpRacers[num];
				string racerId = "";
				switch (racerName) {
				case "Keith H.":
					racerId = "keith";
					break;
				case "Ruby":
					racerId = "ruby";
					break;
				case "Kai":
					racerId = "kai";
					break;
				case "Zara":
					racerId = "zara";
					break;
				case "Hunter":
					racerId = "hunter";
					break;
				case "Connor":
					racerId = "connor";
					break;
				case "Lucy":
					racerId = "lucy";
					break;
				case "Maya":
					racerId = "maya";
					break;
				case "Chloe":
					racerId = "chloe";
					break;
				case "Weeksy":
					racerId = "weeksy";
					break;
				case "Henry":
					racerId = "henry";
					break;
				case "Yuki":
					racerId = "yuki";
					break;
				case "Jay":
					racerId = "jay";
					break;
				case "Max":
					racerId = "max";
					break;
				case "Miki":
					racerId = "miki";
					break;
				case "Jordan":
					racerId = "jordan";
					break;
				case "Uwan":
					racerId = "uwan";
					break;
				case "Bega":
					racerId = "bega";
					break;
				case "Cooper":
					racerId = "cooper";
					break;
				case "Amelia":
					racerId = "amelia";
					break;
				case "Tim":
					racerId = "tim";
					break;
				case "Sonja":
					racerId = "sonja";
					break;
				case "Barbara":
					racerId = "barbara";
					break;
				case "William":
					racerId = "will";
					break;
				case "Takada":
					racerId = "takada";
					break;
				case "Grace":
					racerId = "grace";
					break;
				case "Jack":
					racerId = "jack";
					break;
				case "Joe":
					racerId = "joe";
					break;
				case "Hannah":
					racerId = "hannah";
					break;
				case "Dave":
					racerId = "dave";
					break;
				case "Oliver":
					racerId = "oliver";
					break;
				case "Noah":
					racerId = "noah";
					break;
				case "Gelar":
					racerId = "gelar";
					break;
				case "Apari":
					racerId = "apari";
					break;
				case "Logan":
					racerId = "logan";
					break;
				case "Mason":
					racerId = "mason";
					break;
				case "Harry":
					racerId = "harry";
					break;
				case "Mia":
					racerId = "mia";
					break;
				case "Chris":
					racerId = "chris";
					break;
				case "Greg":
					racerId = "greg";
					break;
				case "Billy":
					racerId = "billy";
					break;
				case "Frankie":
					racerId = "frankie";
					break;
				case "Eva":
					racerId = "eva";
					break;
				case "Jackson":
					racerId = "jackson";
					break;
				case "Flynn":
					racerId = "flynn";
					break;
				case "Hudson":
					racerId = "hudson";
					break;
				case "Violet":
					racerId = "violet";
					break;
				case "Savannah":
					racerId = "savannah";
					break;
				case "Isabella":
					racerId = "isabella";
					break;
				case "Layla":
					racerId = "layla";
					break;
				case "Archer":
					racerId = "archer";
					break;
				case "Riley":
					racerId = "riley";
					break;
				}
				if (!string.IsNullOrEmpty(racerId)) {
					this.beatenUpRacers[num] = racerId;
				}
			}
		}
		/// <summary>
		/// Reader for version 3. It is the first with resolution width and height, fullscreen,
		/// cargo and petrol can serials, and separate keyboard and joystick steering values. Time
		/// is still a float here and is widened to double.
		/// </summary>
		private void LoadVersion3(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			Profile.time = (double)this.saveManager.GetFloat(id + ".time", 0f);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			// Steering values appear first in this version. Older saves keep the values
			// ResetControlsValues set.
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardSensitivity);
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
		}
		/// <summary>
		/// Moves old loose storage into the garage, expanding shop product ids into real part
		/// serials. It moves the petrol in the can and the item list into the garage, expands the
		/// garage's pending purchases, then rewrites the cargo content of the player's cargo record
		/// and of each car's first body. Records here are still "key=value" text, which
		/// UpdateVersion4 later turns into byte arrays.
		/// </summary>
		private void UpdateVersion3(string id) {
			// The garage parking house must exist; its fields are updated in memory before being
			// written back.
			ParkingHouse parkingHouse = ParkingManager.Instance.GetParkingHouse("garage");
			bool garageChanged = false;
			string storagePending = "";
			// Pending purchases are read from the garage's text record before it is replaced
			// below.
			if (this.saveManager.HasKey(id + ".parking.garage")) {
				string garageText = this.saveManager.GetString(id + ".parking.garage", "");
				if (garageText.Length > 0) {
					Dictionary<string, string> garageProps = this.PropsFromString(garageText);
					if (garageProps.ContainsKey("storagePending")) {
						storagePending = garageProps["storagePending"];
					}
				}
			}
			if (this.saveManager.HasKey(id + ".petrolInCan")) {
				parkingHouse.petrolInCan = this.saveManager.GetFloat(id + ".petrolInCan", 0f);
				garageChanged = true;
				this.saveManager.DeleteKey(id + ".petrolInCan");
			}
			// Items are appended to existing storage with a comma, or become the storage if it is
			// empty.
			if (this.saveManager.HasKey(id + ".items")) {
				string items = this.saveManager.GetString(id + ".items", "");
				if (string.IsNullOrEmpty(parkingHouse.storage)) {
					parkingHouse.storage = items;
				} else {
					parkingHouse.storage = parkingHouse.storage + "," + items;
				}
				garageChanged = true;
				this.saveManager.DeleteKey(id + ".items");
			}
			// Each pending id is turned into part serials by LoadFromShop and appended to storage.
			if (!string.IsNullOrEmpty(storagePending)) {
				string[] pendingIds = storagePending.Split(new char[]
				{
					','
				});
				for (int i = 0; i < pendingIds.Length; i++) {
					string productId = pendingIds[i];
					string serials = this.LoadFromShop(productId);
					if (string.IsNullOrEmpty(parkingHouse.storage)) {
						parkingHouse.storage = serials;
					} else {
						parkingHouse.storage = parkingHouse.storage + "," + serials;
					}
				}
				garageChanged = true;
			}
			// The garage is written back as text only when something changed.
			if (garageChanged) {
				VProp garageProp = parkingHouse.GetProp();
				this.saveManager.SetString(id + ".parking.garage", garageProp.ToString());
			}
			// Zero means there is no cargo record to update.
			if (this.playerCargoSerial != 0) {
				string cargoKey = id + "." + this.playerCargoSerial.ToString();
				if (this.saveManager.HasKey(cargoKey)) {
					string cargoText = this.saveManager.GetString(cargoKey, "");
					Dictionary<string, string> cargoProps = this.PropsFromString(cargoText);
					string cargoContent = "";
					if (cargoProps.ContainsKey("cargoContent")) {
						cargoContent = cargoProps["cargoContent"];
					}
					if (!string.IsNullOrEmpty(cargoContent)) {
						string[] cargoIds = cargoContent.Split(new char[]
						{
							','
						});
						cargoContent = "";
						for (int j = 0; j < cargoIds.Length; j++) {
							string productId = cargoIds[j];
							string serials = this.LoadFromShop(productId);
							if (string.IsNullOrEmpty(cargoContent)) {
								cargoContent = serials;
							} else {
								cargoContent = cargoContent + "," + serials;
							}
						}
						cargoProps["cargoContent"] = cargoContent;
						string newCargoText = this.ConvertDictionaryToVPropString(ref cargoProps);
						this.saveManager.SetString(cargoKey, newCargoText);
					}
				}
			}
			// Each car's first Body record gets the same cargo expansion as the player's cargo.
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (!string.IsNullOrEmpty(carListText)) {
				string[] carNames = carListText.Split(new char[]
				{
					','
				});
				for (int k = 0; k < carNames.Length; k++) {
					string carName = carNames[k];
					string carKey = string.Format("{0}.{1}", id, carName);
					string carPartsText = this.saveManager.GetString(carKey, "");
					if (!string.IsNullOrEmpty(carPartsText)) {
						bool foundBody = false;
						string[] carParts = carPartsText.Split(new char[]
						{
							','
						});
						// Starts at index 1 and skips "0" entries. It stops once a Body is found
						// or when a record is empty.
						for (int l = 1; l < carParts.Length && !foundBody; l++) {
							string partSerial = carParts[l];
							if (!(partSerial == "0")) {
								string partKey = string.Format("{0}.{1}", id, partSerial);
								string partText = this.saveManager.GetString(partKey, "");
								if (partText.Length == 0) {
									break;
								}
								Dictionary<string, string> partProps = this.PropsFromString(partText);
								if (partProps.ContainsKey("id") && partProps["id"] == "Body") {
									foundBody = true;
									string cargoContent = "";
									if (partProps.ContainsKey("cargoContent")) {
										cargoContent = partProps["cargoContent"];
									}
									if (!string.IsNullOrEmpty(cargoContent)) {
										string[] cargoIds = cargoContent.Split(new char[]
										{
											','
										});
										cargoContent = "";
										for (int m = 0; m < cargoIds.Length; m++) {
											string productId = cargoIds[m];
											string serials = this.LoadFromShop(productId);
											if (string.IsNullOrEmpty(cargoContent)) {
												cargoContent = serials;
											} else {
												cargoContent = cargoContent + "," + serials;
											}
										}
										partProps["cargoContent"] = cargoContent;
										string newPartText = this.ConvertDictionaryToVPropString(ref partProps);
										this.saveManager.SetString(partKey, newPartText);
									}
								}
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Turns a product id into the serials of freshly created parts. Anything that is not
		/// exactly 8 characters, or that starts with a digit, is returned unchanged as an existing
		/// serial. For a shop id, the item is built from its blueprint or as a single part, all its
		/// part serials are collected, it is saved through VFactory and its object is destroyed.
		/// </summary>
		private string LoadFromShop(string productId) {
			string serials = "";
			// Example: "123" is returned as "123". An 8-character id starting with a letter is
			// looked up in the shop.
			if (productId.Length != 8 || char.IsDigit(productId[0])) {
				return productId;
			}
			ShopItem item = GM.Instance.Shop.GetItem(productId);
			VComp vComp = null;
			string name = item.name;
			// Blueprint items are built by name, other items from their type, name and brand.
			if (item.blueprint) {
				vComp = VFactory.Instance.LoadFromBlueprint(name);
			} else {
				string brand = item.brand.ToString();
				string type = item.type.ToString();
				vComp = VFactory.Instance.CreatePart(type, name, brand);
			}
			if (vComp != null) {
				// Null entries are skipped. Example: parts with serials 41, 42 and 43 give
				// "41,42,43".
				VComp[] parts = vComp.Parts;
				for (int i = 0; i < parts.Length; i++) {
					VComp part = parts[i];
					if (part != null) {
						if (serials.Length == 0) {
							serials = part.serial.ToString();
						} else {
							serials = serials + "," + part.serial.ToString();
						}
					}
				}
				// The part is saved before its scene object is destroyed, so only the record
				// remains.
				VFactory.Instance.Save(vComp, true);
				UnityEngine.Object.Destroy(vComp.gameObject);
			}
			// Empty when no part was created.
			return serials;
		}
		/// <summary>
		/// Builds the "key=value" text PropsFromString reads, one line per entry with a trailing
		/// newline. {id: Body, brand: X} becomes "id=Body\nbrand=X\n", in the dictionary's
		/// enumeration order.
		/// </summary>
		private string ConvertDictionaryToVPropString(ref Dictionary<string, string> props) {
			string propText = "";
			foreach (KeyValuePair<string, string> current in props) {
				propText = propText + current.Key + "=" + current.Value + "\n";
			}
			return propText;
		}
		/// <summary>
		/// Reader for version 4. It is the version 3 reader plus lastMode.
		/// </summary>
		private void LoadVersion4(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			Profile.time = (double)this.saveManager.GetFloat(id + ".time", 0f);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardSensitivity);
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
		}
		/// <summary>
		/// Converts text part records, parking houses and places, mission data and race results
		/// into binary VProp records. Part records from 1 to the serial counter are converted by
		/// their "id" through the matching converter, and ids not listed stay as text. Parking is
		/// reloaded once the houses and places are binary.
		/// </summary>
		private void UpdateVersion4(string profileId) {
			string key;
			if (this.saveManager.HasKey(profileId + ".serialCounter")) {
				int serialCounter = this.saveManager.GetInt(profileId + ".serialCounter", 0);
				for (int i = 1; i <= serialCounter; i++) {
					key = string.Format("{0}.{1}", profileId, i.ToString());
					// Records already stored as byte arrays are skipped, so running this again
					// leaves them alone.
					if (this.saveManager.HasKey(key) && this.saveManager.GetTypeOfKey(key) != BinaryTypes.ByteArray) {
						string partText = this.saveManager.GetString(key, "");
						Dictionary<string, string> partProps = this.PropsFromString(partText);
						if (partProps.ContainsKey("id")) {
							string compType = partProps["id"];
							byte[] partData = null;
							switch (compType) {
							case "Frame":
							case "AirFilter":
							case "AntiRollBar":
							case "Brake":
							case "Bumper":
							case "Clutch":
							case "DifferentialBox":
							case "DriveShaft":
							case "Exhaust":
							case "Fan":
							case "GearBox":
							case "Generator":
							case "Hub":
							case "Mirror":
							case "Motor":
							case "Numberplate":
							case "OilFilter":
							case "Radiator":
							case "Starter":
							case "Steering":
							case "Suspension":
							case "Thermostat":
							case "WaterPump":
							case "Wing":
							case "HeadLight":
							case "TailLight":
							case "Horn":
							case "DriveBelt":
							case "Sparks":
							case "SwayBar":
							case "Dashboard":
							case "RpmGauge":
							case "Speedometer":
							case "WaterTempGauge":
							case "OilTempGauge":
							case "FuelLevelGauge":
							case "BatteryChargeGauge":
							case "BatteryLevelGauge":
							case "Supercharger":
							case "HalfAxle":
								partData = this.ConvertSimpleVComp(ref partProps);
								break;
							case "Battery":
								partData = this.ConvertSimpleVCompWithOneFloat(ref partProps, "chargeLevel");
								break;
							case "Body":
								partData = this.ConvertBody(ref partProps);
								break;
							case "Carburetor":
								partData = this.ConvertSimpleVCompWithOneFloat(ref partProps, "sensitivity");
								break;
							case "Ignition":
								partData = this.ConvertSimpleVCompWithOneFloat(ref partProps, "timing");
								break;
							case "Oil":
								partData = this.ConvertSimpleVCompWithOneFloat(ref partProps, "amount");
								break;
							case "Tire":
								partData = this.ConvertSimpleVCompWithOneFloat(ref partProps, "pressure");
								break;
							case "Water":
								partData = this.ConvertSimpleVCompWithOneFloat(ref partProps, "amount");
								break;
							case "Rim":
								partData = this.ConvertRim(ref partProps);
								break;
							case "Window":
								partData = this.ConvertWindow(ref partProps);
								break;
							case "Fusebox":
								partData = this.ConvertFusebox(ref partProps);
								break;
							case "Fuel":
								partData = this.ConvertFuel(ref partProps);
								break;
							case "Cover":
								partData = this.ConvertCover(ref partProps);
								break;
							case "Stats":
								partData = this.ConvertStats(ref partProps);
								break;
							case "Cargo":
								partData = this.ConvertCargo(ref partProps);
								break;
							}
							// A null result, from an id with no converter, leaves the text record
							// as it was.
							if (partData != null) {
								this.saveManager.SetByteArray(key, partData);
							}
						}
					}
				}
			}
			// This list and the counts below pair up by index: the first house has 11 places and
			// the last one has 1.
			string[] houseNames = new string[]
			{
				"garage",
				"medium_a",
				"large_a",
				"small_a",
				"medium_b",
				"small_b",
				"large_b",
				"motel"
			};
			int[] placeCounts = new int[]
			{
				11,
				4,
				6,
				2,
				4,
				2,
				6,
				1
			};
			for (int j = 0; j < houseNames.Length; j++) {
				string houseName = houseNames[j];
				key = string.Format("{0}.parking.{1}", profileId, houseName);
				if (this.saveManager.HasKey(key)) {
					string houseText = this.saveManager.GetString(key, "");
					Dictionary<string, string> houseProps = this.PropsFromString(houseText);
					VProp houseProp = new VProp();
					// Only the listed fields are copied. Any other key in the text record is
					// dropped.
					this.ConvertString(ref houseProp, ref houseProps, "id");
					this.ConvertFloat(ref houseProp, ref houseProps, "price");
					this.ConvertBool(ref houseProp, ref houseProps, "available");
					this.ConvertFloat(ref houseProp, ref houseProps, "petrolInCan");
					this.ConvertFloat(ref houseProp, ref houseProps, "canVolume");
					this.ConvertString(ref houseProp, ref houseProps, "storage");
					byte[] houseData = houseProp.Serialize();
					if (houseData != null) {
						this.saveManager.SetByteArray(key, houseData);
					}
				}
				for (int k = 0; k < placeCounts[j]; k++) {
					// Example: house index 0, place 3 on slot 1 uses key "p1.place.garage_3".
					key = string.Format("{0}.place.{1}_{2}", profileId, houseName, k);
					if (this.saveManager.HasKey(key)) {
						string placeText = this.saveManager.GetString(key, "");
						Dictionary<string, string> placeProps = this.PropsFromString(placeText);
						VProp placeProp = new VProp();
						this.ConvertString(ref placeProp, ref placeProps, "id");
						if (placeProps.ContainsKey("placeType")) {
							// The place type may be stored as numeric text such as "2.0". It goes
							// through float to int and is saved as the enum's name.
							PlaceType placeType = (PlaceType)((int)Convert.ToSingle(placeProps["placeType"]));
							placeProp.SetString("placeType", placeType.ToString());
						}
						this.ConvertBool(ref placeProp, ref placeProps, "available");
						this.ConvertString(ref placeProp, ref placeProps, "car");
						this.ConvertString(ref placeProp, ref placeProps, "lastCar");
						byte[] placeData = placeProp.Serialize();
						if (placeData != null) {
							this.saveManager.SetByteArray(key, placeData);
						}
					}
				}
			}
			// Parking is loaded once its records are binary.
			ParkingManager.Instance.Load(profileId);
			// The mission record is converted with its name, start and end times, last dialog and
			// UI state, and state id.
			key = profileId + ".missionData";
			if (this.saveManager.HasKey(key)) {
				string missionText = this.saveManager.GetString(key, "");
				Dictionary<string, string> missionProps = this.PropsFromString(missionText);
				VProp missionProp = new VProp();
				this.ConvertString(ref missionProp, ref missionProps, "name");
				this.ConvertFloat(ref missionProp, ref missionProps, "startTime");
				this.ConvertFloat(ref missionProp, ref missionProps, "endTime");
				this.ConvertString(ref missionProp, ref missionProps, "lastDialogId");
				this.ConvertString(ref missionProp, ref missionProps, "lastUIButton");
				this.ConvertString(ref missionProp, ref missionProps, "lastUIButtonAction");
				this.ConvertInt(ref missionProp, ref missionProps, "stateId");
				byte[] missionData = missionProp.Serialize();
				if (missionData != null) {
					this.saveManager.SetByteArray(key, missionData);
				}
			}
			// Uses the result keys the version 4 reader collected. Empty records are skipped.
			if (this.raceList != null) {
				for (int i = 0; i < this.raceList.Length; i++) {
					string resultKey = this.raceList[i];
					key = profileId + "." + resultKey;
					string resultText = this.saveManager.GetString(key, "");
					if (resultText.Length > 0) {
						this.ConvertRaceResults(resultText, key);
					}
				}
			}
		}
		/// <summary>
		/// For parts that carry only the shared fields.
		/// </summary>
		private byte[] ConvertSimpleVComp(ref Dictionary<string, string> props) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			return vProp.Serialize();
		}
		/// <summary>
		/// The shared fields plus one float named by param, such as "chargeLevel" for a battery.
		/// </summary>
		private byte[] ConvertSimpleVCompWithOneFloat(ref Dictionary<string, string> props, string param) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			this.ConvertFloat(ref vProp, ref props, param);
			return vProp.Serialize();
		}
		/// <summary>
		/// Int-valued body fields may be float text such as "3.0", so they pass through
		/// Convert.ToSingle and are truncated to int.
		/// </summary>
		private byte[] ConvertBody(ref Dictionary<string, string> props) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			this.ConvertColor(ref vProp, ref props, "Paintcolor");
			this.ConvertColor(ref vProp, ref props, "Stripecolor");
			this.ConvertColor(ref vProp, ref props, "Dirtcolor");
			if (props.ContainsKey("Stripetype")) {
				int stripeType = (int)Convert.ToSingle(props["Stripetype"]);
				vProp.SetInt("Stripetype", stripeType);
			}
			if (props.ContainsKey("Randomseed")) {
				int randomSeed = (int)Convert.ToSingle(props["Randomseed"]);
				vProp.SetInt("Randomseed", randomSeed);
			}
			this.ConvertFloat(ref vProp, ref props, "ChromeMetallic");
			this.ConvertFloat(ref vProp, ref props, "ChromeRoughness");
			this.ConvertFloat(ref vProp, ref props, "Wear");
			this.ConvertFloat(ref vProp, ref props, "Dirt");
			this.ConvertFloat(ref vProp, ref props, "Rust");
			this.ConvertString(ref vProp, ref props, "cargoContent");
			this.ConvertFloat(ref vProp, ref props, "cargoMass");
			this.ConvertFloat(ref vProp, ref props, "cargoSpaceUsed");
			return vProp.Serialize();
		}
		private byte[] ConvertRim(ref Dictionary<string, string> props) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			this.ConvertColor(ref vProp, ref props, "Rimcolor");
			this.ConvertFloat(ref vProp, ref props, "Metallic");
			this.ConvertFloat(ref vProp, ref props, "Roughness");
			this.ConvertColor(ref vProp, ref props, "Dirtcolor");
			this.ConvertFloat(ref vProp, ref props, "Dirt");
			this.ConvertFloat(ref vProp, ref props, "Rust");
			return vProp.Serialize();
		}
		private byte[] ConvertWindow(ref Dictionary<string, string> props) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			this.ConvertColor(ref vProp, ref props, "Windowcolor");
			this.ConvertFloat(ref vProp, ref props, "Metallic");
			this.ConvertFloat(ref vProp, ref props, "Damage");
			return vProp.Serialize();
		}
		private byte[] ConvertFusebox(ref Dictionary<string, string> props) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			this.ConvertBool(ref vProp, ref props, "headLightFuse");
			this.ConvertBool(ref vProp, ref props, "tailLightFuse");
			this.ConvertBool(ref vProp, ref props, "brakeLightFuse");
			this.ConvertBool(ref vProp, ref props, "reverseLightFuse");
			this.ConvertBool(ref vProp, ref props, "hornFuse");
			this.ConvertBool(ref vProp, ref props, "fanFuse");
			this.ConvertBool(ref vProp, ref props, "dashFuse");
			return vProp.Serialize();
		}
		private byte[] ConvertFuel(ref Dictionary<string, string> props) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			this.ConvertFloat(ref vProp, ref props, "amount");
			this.ConvertFloat(ref vProp, ref props, "maxAmount");
			return vProp.Serialize();
		}
		private byte[] ConvertCover(ref Dictionary<string, string> props) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			this.ConvertColor(ref vProp, ref props, "Paintcolor");
			this.ConvertColor(ref vProp, ref props, "Dirtcolor");
			this.ConvertFloat(ref vProp, ref props, "Dirt");
			this.ConvertFloat(ref vProp, ref props, "Wear");
			return vProp.Serialize();
		}
		private byte[] ConvertStats(ref Dictionary<string, string> props) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			if (props.ContainsKey("modelYear")) {
				int modelYear = (int)Convert.ToSingle(props["modelYear"]);
				vProp.SetInt("modelYear", modelYear);
			}
			this.ConvertString(ref vProp, ref props, "numberPlate");
			this.ConvertFloat(ref vProp, ref props, "mileage");
			this.ConvertFloat(ref vProp, ref props, "topSpeed");
			this.ConvertFloat(ref vProp, ref props, "priceFactor");
			this.ConvertFloat(ref vProp, ref props, "racePoints");
			this.ConvertFloat(ref vProp, ref props, "dirt");
			this.ConvertFloat(ref vProp, ref props, "wear");
			return vProp.Serialize();
		}
		private byte[] ConvertCargo(ref Dictionary<string, string> props) {
			VProp vProp = new VProp();
			this.ConvertCommonProps(ref props, ref vProp);
			this.ConvertString(ref vProp, ref props, "cargoContent");
			this.ConvertFloat(ref vProp, ref props, "cargoMass");
			this.ConvertFloat(ref vProp, ref props, "cargoSpaceUsed");
			return vProp.Serialize();
		}
		/// <summary>
		/// Only the text "1" is true. "0", "true" and anything else are false. A missing key adds
		/// nothing.
		/// </summary>
		private void ConvertBool(ref VProp vProp, ref Dictionary<string, string> props, string param) {
			if (props.ContainsKey(param)) {
				bool value = props[param] == "1";
				vProp.SetBool(param, value);
			}
		}
		/// <summary>
		/// A missing key adds nothing, so readers later get their own default.
		/// </summary>
		private void ConvertFloat(ref VProp vProp, ref Dictionary<string, string> props, string param) {
			if (props.ContainsKey(param)) {
				vProp.SetFloat(param, Convert.ToSingle(props[param]));
			}
		}
		private void ConvertString(ref VProp vProp, ref Dictionary<string, string> props, string param) {
			if (props.ContainsKey(param)) {
				vProp.SetString(param, props[param]);
			}
		}
		private void ConvertInt(ref VProp vProp, ref Dictionary<string, string> props, string param) {
			if (props.ContainsKey(param)) {
				vProp.SetInt(param, Convert.ToInt32(props[param]));
			}
		}
		/// <summary>
		/// The colour text is parsed by VProp.GetColorFromString.
		/// </summary>
		private void ConvertColor(ref VProp vProp, ref Dictionary<string, string> props, string param) {
			if (props.ContainsKey(param)) {
				Color colorFromString = VProp.GetColorFromString(props[param]);
				vProp.SetColor(param, colorFromString);
			}
		}
		/// <summary>
		/// The fields every part record shares. "damages" is kept as its raw string.
		/// </summary>
		private void ConvertCommonProps(ref Dictionary<string, string> props, ref VProp vProp) {
			this.ConvertString(ref vProp, ref props, "name");
			this.ConvertString(ref vProp, ref props, "id");
			this.ConvertString(ref vProp, ref props, "brand");
			this.ConvertInt(ref vProp, ref props, "serial");
			this.ConvertInt(ref vProp, ref props, "parentSerial");
			this.ConvertString(ref vProp, ref props, "mountPoint");
			this.ConvertString(ref vProp, ref props, "mountRoot");
			this.ConvertFloat(ref vProp, ref props, "modifier");
			if (props.ContainsKey("damages")) {
				string value = props["damages"];
				vProp.SetString("damages", value);
			}
		}
		/// <summary>
		/// Parses "key=value" lines. Empty lines and lines starting with "//" or ";" are skipped.
		/// Example: "id=Body\n// note\nbrand=X" gives {id: Body, brand: X}.
		/// </summary>
		private Dictionary<string, string> PropsFromString(string props) {
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			string[] lines = props.Split(new char[]
			{
				'\n'
			});
			for (int i = 0; i < lines.Length; i++) {
				string line = lines[i];
				if (line.Length != 0 && !line.StartsWith("//") && !line.StartsWith(";")) {
					string[] parts = line.Split(new char[]
					{
						'='
					});
					string key = "";
					string value = "";
					if (parts.Length != 0) {
						// Only the first two parts are used: "a=b=c" gives key "a" and value "b".
						// Keys and values are trimmed.
						if (parts.Length > 1) {
							key = parts[0].Trim();
							value = parts[1].Trim();
						}
						// A later duplicate key overwrites the earlier one. A line without '='
						// leaves the key empty and is not added.
						if (dictionary.ContainsKey(key)) {
							dictionary[key] = value;
						} else if (key.Length > 0) {
							dictionary.Add(key, value);
						}
					}
				}
			}
			return dictionary;
		}
		/// <summary>
		/// Converts one comma-separated race result into a RaceResult, adds it to bestResults and
		/// overwrites the text at the same key with the binary record. Twelve fields use the
		/// current layout, eleven use the older one without a race field, and any other count is
		/// left unchanged.
		/// </summary>
		public void ConvertRaceResults(string data, string key) {
			string[] fields = data.Split(new char[]
			{
				','
			});
			if (fields.Length == 12) {
				RaceResult raceResult = new RaceResult();
				int fieldIndex = 0;
				raceResult.trackID = fields[fieldIndex++];
				raceResult.driver = fields[fieldIndex++];
				raceResult.race = fields[fieldIndex++];
				raceResult.mode = fields[fieldIndex++].ToEnum<Race.Mode>();
				raceResult.date = Convert.ToSingle(fields[fieldIndex++]);
				raceResult.time = Convert.ToSingle(fields[fieldIndex++]);
				raceResult.position = Convert.ToInt32(fields[fieldIndex++]);
				raceResult.money = Convert.ToSingle(fields[fieldIndex++]);
				raceResult.carName = fields[fieldIndex++];
				raceResult.otherCar = fields[fieldIndex++];
				raceResult.otherDriver = fields[fieldIndex++];
				raceResult.numberOfLaps = Convert.ToInt32(fields[fieldIndex++]);
				// Add throws if a result with the same key was already added.
				this.bestResults.Add(raceResult.Key, raceResult);
				this.saveManager.SetByteArray(key, raceResult.GetProp().Serialize());
				return;
			}
			if (fields.Length == 11) {
				this.ConvertOldRaceResults(fields, key);
			}
		}
		/// <summary>
		/// The older layout has no race field. The mode text doubles as its source: "TIME" gives
		/// race "TimeLap", "RACE" gives "RaceLap", "CHALLENGE" gives "Challenge", and any other
		/// value an empty race name.
		/// </summary>
		public void ConvertOldRaceResults(string[] list, string key) {
			RaceResult raceResult = new RaceResult();
			int fieldIndex = 0;
			raceResult.trackID = list[fieldIndex++];
			raceResult.driver = list[fieldIndex++];
			raceResult.race = "";
			if (list[fieldIndex] == "TIME") {
				raceResult.race = "TimeLap";
			} else if (list[fieldIndex] == "RACE") {
				raceResult.race = "RaceLap";
			} else if (list[fieldIndex] == "CHALLENGE") {
				raceResult.race = "Challenge";
			}
			// The same field is then parsed as the mode and consumed.
			raceResult.mode = list[fieldIndex++].ToEnum<Race.Mode>();
			raceResult.date = Convert.ToSingle(list[fieldIndex++]);
			raceResult.time = Convert.ToSingle(list[fieldIndex++]);
			raceResult.position = Convert.ToInt32(list[fieldIndex++]);
			raceResult.money = Convert.ToSingle(list[fieldIndex++]);
			raceResult.carName = list[fieldIndex++];
			raceResult.otherCar = list[fieldIndex++];
			raceResult.otherDriver = list[fieldIndex++];
			raceResult.numberOfLaps = Convert.ToInt32(list[fieldIndex++]);
			this.bestResults.Add(raceResult.Key, raceResult);
			this.saveManager.SetByteArray(key, raceResult.GetProp().Serialize());
		}
		/// <summary>
		/// Reader for versions 5 and up to 7. It is the first to read mission data as bytes, load
		/// parking, and rebuild bestResults from the binary records UpdateVersion4 produced.
		/// </summary>
		private void LoadVersion5(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			Profile.time = (double)this.saveManager.GetFloat(id + ".time", 0f);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardSensitivity);
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			ParkingManager.Instance.Load(id);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
			if (this.raceList != null) {
				for (int i = 0; i < this.raceList.Length; i++) {
					string resultKey = this.raceList[i];
					byte[] resultData = this.saveManager.GetByteArray(id + "." + resultKey, null);
					if (resultData != null && resultData.Length != 0) {
						VProp resultProp = new VProp();
						resultProp.Deserialize(resultData);
						RaceResult raceResult = new RaceResult();
						raceResult.SetProp(resultProp);
						this.bestResults.Add(raceResult.Key, raceResult);
					}
				}
			}
		}
		/// <summary>
		/// Adds a steering wheel to cars that have a steering part and a body but no wheel. The
		/// wheel takes the steering part's brand, mounts on the body, and is appended to the car's
		/// part list.
		/// </summary>
		private void UpdateVersion5(string id) {
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (string.IsNullOrEmpty(carListText)) {
				return;
			}
			string[] carNames = carListText.Split(new char[]
			{
				','
			});
			for (int i = 0; i < carNames.Length; i++) {
				string carName = carNames[i];
				string carKey = string.Format("{0}.{1}", id, carName);
				string carPartsText = this.saveManager.GetString(carKey, "");
				if (!string.IsNullOrEmpty(carPartsText)) {
					string[] carParts = carPartsText.Split(new char[]
					{
						','
					});
					if (carParts.Length != 0) {
						int bodySerial = 0;
						string steeringBrand = "";
						bool hasSteeringWheel = false;
						for (int j = 0; j < carParts.Length; j++) {
							string partSerial = carParts[j];
							if (!(partSerial == carParts[0])) {
								string partKey = string.Format("{0}.{1}", id, partSerial);
								byte[] partData = this.saveManager.GetByteArray(partKey, null);
								if (partData == null || partData.Length == 0) {
									break;
								}
								VProp partProp = new VProp();
								partProp.Deserialize(partData);
								if (partProp.GetString("id", "") == "Steering") {
									steeringBrand = partProp.GetString("brand", "");
								} else if (partProp.GetString("id", "") == "Body") {
									bodySerial = int.Parse(partSerial);
								} else if (partProp.GetString("id", "") == "SteeringWheel") {
									hasSteeringWheel = true;
								}
							}
						}
						// All three conditions must hold: no wheel yet, a known steering brand,
						// and a body serial.
						if (!hasSteeringWheel && steeringBrand.Length != 0 && bodySerial != 0) {
							SteeringWheel steeringWheel = (SteeringWheel)VFactory.Instance.CreatePart("SteeringWheel", "SteeringWheel", steeringBrand);
							if (steeringWheel != null) {
								steeringWheel.parentSerial = bodySerial;
								VProp steeringWheelProp = steeringWheel.GetProp();
								this.saveManager.SetByteArray(string.Format("{0}.{1}", id, steeringWheel.serial.ToString()), steeringWheelProp.Serialize());
								// The new serial is appended to the stored part list, for example
								// "...,12,15" becomes "...,12,15,57".
								carPartsText = string.Format("{0},{1}", carPartsText, steeringWheel.serial.ToString());
								this.saveManager.SetString(carKey, carPartsText);
								UnityEngine.Object.Destroy(steeringWheel.gameObject);
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Reader for version 6, with the same keys as the version 5 reader.
		/// </summary>
		private void LoadVersion6(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			Profile.time = (double)this.saveManager.GetFloat(id + ".time", 0f);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardSensitivity);
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			ParkingManager.Instance.Load(id);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
			if (this.raceList != null) {
				for (int i = 0; i < this.raceList.Length; i++) {
					string resultKey = this.raceList[i];
					byte[] resultData = this.saveManager.GetByteArray(id + "." + resultKey, null);
					if (resultData != null && resultData.Length != 0) {
						VProp resultProp = new VProp();
						resultProp.Deserialize(resultData);
						RaceResult raceResult = new RaceResult();
						raceResult.SetProp(resultProp);
						this.bestResults.Add(raceResult.Key, raceResult);
					}
				}
			}
		}
		/// <summary>
		/// Replaces each single exhaust part with a manifold on the motor, a midpipe on the body
		/// and a muffler on the midpipe. Exhausts carried as cargo or kept in garage storage become
		/// loose mufflers. Removed exhaust serials are added to the stored free serial list. Each
		/// exhaust record is deleted as it is found.
		/// </summary>
		private void UpdateVersion6(string id) {
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (string.IsNullOrEmpty(carListText)) {
				return;
			}
			// Both lists are shared by the body cargo passes and the garage pass, and are cleared
			// before each use.
			List<string> removedSerials = new List<string>();
			List<string> mufflerSerials = new List<string>();
			string[] carNames = carListText.Split(new char[]
			{
				','
			});
			for (int i = 0; i < carNames.Length; i++) {
				string carName = carNames[i];
				List<string> exhaustSerials = new List<string>();
				List<string> newPartSerials = new List<string>();
				string carKey = string.Format("{0}.{1}", id, carName);
				string carPartsText = this.saveManager.GetString(carKey, "");
				if (!string.IsNullOrEmpty(carPartsText)) {
					string[] carParts = carPartsText.Split(new char[]
					{
						','
					});
					if (carParts.Length != 0) {
						bool isSEExhaust = false;
						int bodySerial = 0;
						string motorBrand = "";
						string bodyBrand = "";
						Motor.Distributions distribution = Motor.Distributions.L4;
						int motorSerial = 0;
						bool hasMotor = false;
						bool hasExhaust = false;
						string manifoldName = "";
						string manifoldBrand = "";
						string midpipeName = "";
						string mufflerName = "";
						string pipeBrand = "";
						string exhaustSerial = "";
						List<string> cargoSerials;
						for (int j = 0; j < carParts.Length; j++) {
							string partSerial = carParts[j];
							if (!(partSerial == carParts[0])) {
								string partKey = string.Format("{0}.{1}", id, partSerial);
								byte[] partData = this.saveManager.GetByteArray(partKey, null);
								if (partData == null || partData.Length == 0) {
									break;
								}
								VProp partProp = new VProp();
								partProp.Deserialize(partData);
								// The old exhaust record is deleted straight away and its serial
								// is kept so it can be removed from the part list.
								if (partProp.GetString("id", "") == "Exhaust") {
									hasExhaust = true;
									isSEExhaust = partProp.GetString("name", "").Contains("_SE");
									exhaustSerial = partSerial;
									exhaustSerials.Add(partSerial);
									this.saveManager.DeleteKey(partKey);
								} else if (partProp.GetString("id", "") == "Motor") {
									hasMotor = true;
									motorBrand = partProp.GetString("brand", "");
									string motorName = partProp.GetString("name", "");
									motorSerial = int.Parse(partSerial);
									// Each known motor name selects a manifold brand, a manifold
									// name and a cylinder layout. Unknown names keep an empty
									// brand and name and the L4 layout.
									switch (motorName) {
									case "Engine_LX4":
										manifoldBrand = "Kanji";
										manifoldName = "ExhaustManifold_L4";
										distribution = Motor.Distributions.L4;
										break;
									case "Engine_SLX4":
										manifoldBrand = "Panania";
										manifoldName = "ExhaustManifold_L4";
										distribution = Motor.Distributions.L4;
										break;
									case "Engine_SL4":
										manifoldBrand = "Walea";
										manifoldName = "ExhaustManifold_L4";
										distribution = Motor.Distributions.L4;
										break;
									case "Engine_XL6":
										manifoldBrand = "Wanja";
										manifoldName = "ExhaustManifold_L6";
										distribution = Motor.Distributions.L6;
										break;
									case "Engine_SL6":
										manifoldBrand = "Camira";
										manifoldName = "ExhaustManifold_L6";
										distribution = Motor.Distributions.L6;
										break;
									case "Engine_LX6":
										manifoldBrand = "Kanji";
										manifoldName = "ExhaustManifold_L6";
										distribution = Motor.Distributions.L6;
										break;
									case "Engine_SV6":
										manifoldBrand = "Walea";
										manifoldName = "ExhaustManifold_V6";
										distribution = Motor.Distributions.V6;
										break;
									case "Engine_SVX6":
										manifoldBrand = "Panania";
										manifoldName = "ExhaustManifold_V6";
										distribution = Motor.Distributions.V6;
										break;
									case "Engine_XV6":
										manifoldBrand = "Euroa1";
										manifoldName = "ExhaustManifold_V6";
										distribution = Motor.Distributions.V6;
										break;
									case "Engine_GTV6":
										manifoldBrand = "Camira";
										manifoldName = "ExhaustManifold_V6";
										distribution = Motor.Distributions.V6;
										break;
									case "Engine_CV8":
										manifoldBrand = "Jingu";
										manifoldName = "ExhaustManifold_V8";
										distribution = Motor.Distributions.V8;
										break;
									case "Engine_GTOV8":
										manifoldBrand = "Buthanbang";
										manifoldName = "ExhaustManifold_V8";
										distribution = Motor.Distributions.V8;
										break;
									case "Engine_GV8":
										manifoldBrand = "Buthanbang";
										manifoldName = "ExhaustManifold_V8";
										distribution = Motor.Distributions.V8;
										break;
									case "Engine_NXV8":
										manifoldBrand = "Narnoo";
										manifoldName = "ExhaustManifold_V8";
										distribution = Motor.Distributions.V8;
										break;
									case "Engine_NRXV8":
										manifoldBrand = "Narnoo";
										manifoldName = "ExhaustManifold_V8";
										distribution = Motor.Distributions.V8;
										break;
									case "Engine_RXV8":
										manifoldBrand = "Euroa1";
										manifoldName = "ExhaustManifold_V8";
										distribution = Motor.Distributions.V8;
										break;
									case "Engine_WGT8":
										manifoldBrand = "Wanja";
										manifoldName = "ExhaustManifold_V8";
										distribution = Motor.Distributions.V8;
										break;
									case "Engine_XGTV8":
										// For this one motor name, the manifold brand depends on
										// the motor's own brand.
										if (motorBrand == "Magura") {
											manifoldBrand = "Magura";
										} else {
											manifoldBrand = "Euroa1";
										}
										manifoldName = "ExhaustManifold_V8";
										distribution = Motor.Distributions.V8;
										break;
									}
									hasMotor = true;
								} else if (partProp.GetString("id", "") == "Body") {
									bodySerial = int.Parse(partSerial);
									bodyBrand = partProp.GetString("brand", "");
									string cargoContent = partProp.GetString("cargoContent", "");
									// Exhausts found in a body's cargo are replaced with loose
									// mufflers whose parent is 0.
									if (cargoContent.Length > 0) {
										removedSerials.Clear();
										mufflerSerials.Clear();
										cargoSerials = new List<string>(cargoContent.Split(new char[]
										{
											','
										}));
										foreach (string cargoSerial in cargoSerials) {
											string cargoKey = string.Format("{0}.{1}", id, cargoSerial);
											byte[] cargoData = this.saveManager.GetByteArray(cargoKey, null);
											if (cargoData == null) {
												break;
											}
											if (cargoData.Length == 0) {
												break;
											}
											VProp cargoProp = new VProp();
											cargoProp.Deserialize(cargoData);
											if (cargoProp.GetString("id", "") == "Exhaust") {
												removedSerials.Add(cargoSerial);
												this.saveManager.DeleteKey(cargoKey);
												string exhaustBrand = cargoProp.GetString("brand", "");
												// Three exhaust brands give a skirt-exit muffler and
												// the rest a rear-exit one.
												bool skirtExit = exhaustBrand == "Camira" || exhaustBrand == "Buthanbang" || exhaustBrand == "Narnoo";
												string name = "";
												if (skirtExit) {
													name = (partProp.GetString("name", "").Contains("_SE") ? "Muffler_SE_skirt" : "Muffler_skirt");
												} else {
													name = (partProp.GetString("name", "").Contains("_SE") ? "Muffler_SE_rear" : "Muffler_rear");
												}
												Muffler muffler = (Muffler)VFactory.Instance.CreatePart("Muffler", name, exhaustBrand);
												muffler.parentSerial = 0;
												VProp mufflerProp = muffler.GetProp();
												this.saveManager.SetByteArray(string.Format("{0}.{1}", id, muffler.serial.ToString()), mufflerProp.Serialize());
												mufflerSerials.Add(muffler.serial.ToString());
												UnityEngine.Object.Destroy(muffler.gameObject);
											}
										}
										// When any exhaust was removed, its serial leaves the
										// cargo list and joins the free serials, the new mufflers
										// join the cargo, and the body record is rewritten.
										if (removedSerials.Count > 0) {
											string freeSerials = this.saveManager.GetString(string.Format("{0}.{1}", id, "freeSerials"), "");
											foreach (string removedSerial in removedSerials) {
												cargoSerials.Remove(removedSerial);
												freeSerials = string.Format("{0},{1}", freeSerials, removedSerial);
											}
											this.saveManager.SetString(string.Format("{0}.{1}", id, "freeSerials"), freeSerials);
											foreach (string mufflerSerial in mufflerSerials) {
												cargoSerials.Add(mufflerSerial);
											}
											string newCargoContent = string.Join(",", cargoSerials.ToArray());
											partProp.SetString("cargoContent", newCargoContent);
											this.saveManager.SetByteArray(partKey, partProp.Serialize());
										}
									}
								}
							}
						}
						List<string> carPartList = new List<string>(carPartsText.Split(",".ToCharArray()));
						// New exhaust parts are built only when an exhaust and a body were both
						// found. The old exhaust serial is taken out of the part list either way.
						if (hasExhaust && bodySerial != 0) {
							carPartList.Remove(exhaustSerial);
							if (hasMotor && motorSerial != 0) {
								// Six body brands use a rear exit and every other body brand a
								// skirt exit.
								bool rearExit = bodyBrand == Brand.Walea.ToString() || bodyBrand == Brand.Wanja.ToString() || bodyBrand == Brand.Jingu.ToString() || bodyBrand == Brand.Panania.ToString() || bodyBrand == Brand.Kanji.ToString() || bodyBrand == Brand.Magura.ToString();
								// Inline layouts get the single "L" midpipe and V layouts the
								// "V_single" one, in the body's brand.
								switch (distribution) {
								case Motor.Distributions.L4:
								case Motor.Distributions.L6:
									midpipeName = (rearExit ? "ExhaustMidpipe_L_rear" : "ExhaustMidpipe_L_skirt");
									pipeBrand = bodyBrand;
									break;
								case Motor.Distributions.V6:
								case Motor.Distributions.V8:
									midpipeName = (rearExit ? "ExhaustMidpipe_V_single_rear" : "ExhaustMidpipe_V_single_skirt");
									pipeBrand = bodyBrand;
									break;
								}
								// Exhausts whose name contains "_SE" become the SE muffler
								// variant.
								if (isSEExhaust) {
									mufflerName = (rearExit ? "Muffler_SE_rear" : "Muffler_SE_skirt");
								} else {
									mufflerName = (rearExit ? "Muffler_rear" : "Muffler_skirt");
								}
								// The manifold is mounted on the motor, saved, and its serial
								// queued for the part list.
								ExhaustManifold exhaustManifold = (ExhaustManifold)VFactory.Instance.CreatePart("ExhaustManifold", manifoldName, manifoldBrand);
								ExhaustMidpipe exhaustMidpipe;
								Muffler muffler;
								if (exhaustManifold != null) {
									exhaustManifold.parentSerial = motorSerial;
									VProp manifoldProp = exhaustManifold.GetProp();
									this.saveManager.SetByteArray(string.Format("{0}.{1}", id, exhaustManifold.serial.ToString()), manifoldProp.Serialize());
									newPartSerials.Add(exhaustManifold.serial.ToString());
									UnityEngine.Object.Destroy(exhaustManifold.gameObject);
								}
								exhaustMidpipe = (ExhaustMidpipe)VFactory.Instance.CreatePart("ExhaustMidpipe", midpipeName, pipeBrand);
								muffler = (Muffler)VFactory.Instance.CreatePart("Muffler", mufflerName, pipeBrand);
								if (exhaustMidpipe != null) {
									exhaustMidpipe.parentSerial = bodySerial;
									VProp midpipeProp = exhaustMidpipe.GetProp();
									this.saveManager.SetByteArray(string.Format("{0}.{1}", id, exhaustMidpipe.serial.ToString()), midpipeProp.Serialize());
									newPartSerials.Add(exhaustMidpipe.serial.ToString());
									if (muffler != null) {
										// The muffler's parent is the midpipe's serial, taken from
										// the midpipe's saved props, at mount point
										// "MufflerMountR".
										muffler.parentSerial = midpipeProp.GetInt("serial", 0);
										muffler.MountPoint = "MufflerMountR";
										VProp mufflerProp = muffler.GetProp();
										this.saveManager.SetByteArray(string.Format("{0}.{1}", id, muffler.serial.ToString()), mufflerProp.Serialize());
										newPartSerials.Add(muffler.serial.ToString());
									}
									UnityEngine.Object.Destroy(exhaustMidpipe.gameObject);
									UnityEngine.Object.Destroy(muffler.gameObject);
								}
								// New serials are appended after the existing parts.
								foreach (string newSerial in newPartSerials) {
									carPartList.Add(newSerial);
								}
							}
						}
						// The part list is written back on every pass, including when nothing
						// changed.
						carPartsText = string.Join(",", carPartList.ToArray());
						this.saveManager.SetString(carKey, carPartsText);
					}
				}
			}
			// The same replacement for exhausts kept in the garage's storage list.
			string garageKey = string.Format("{0}.parking.garage", id);
			byte[] garageData = this.saveManager.GetByteArray(garageKey, null);
			VProp garageProp = new VProp();
			garageProp.Deserialize(garageData);
			string storage = garageProp.GetString("storage", "");
			removedSerials.Clear();
			mufflerSerials.Clear();
			List<string> storedParts = new List<string>(storage.Split(new char[]
			{
				','
			}));
			foreach (string partSerial in storedParts) {
				string partKey = string.Format("{0}.{1}", id, partSerial);
				byte[] partData = this.saveManager.GetByteArray(partKey, null);
				if (partData == null) {
					break;
				}
				if (partData.Length == 0) {
					break;
				}
				VProp partProp = new VProp();
				partProp.Deserialize(partData);
				if (partProp.GetString("id", "") == "Exhaust") {
					removedSerials.Add(partSerial);
					this.saveManager.DeleteKey(partKey);
					string exhaustBrand = partProp.GetString("brand", "");
					bool skirtExit = exhaustBrand == "Camira" || exhaustBrand == "Buthanbang" || exhaustBrand == "Narnoo";
					string name = "";
					if (skirtExit) {
						name = (partProp.GetString("name", "").Contains("_SE") ? "Muffler_SE_skirt" : "Muffler_skirt");
					} else {
						name = (partProp.GetString("name", "").Contains("_SE") ? "Muffler_SE_rear" : "Muffler_rear");
					}
					Muffler muffler = (Muffler)VFactory.Instance.CreatePart("Muffler", name, exhaustBrand);
					muffler.parentSerial = 0;
					VProp mufflerProp = muffler.GetProp();
					this.saveManager.SetByteArray(string.Format("{0}.{1}", id, muffler.serial.ToString()), mufflerProp.Serialize());
					mufflerSerials.Add(muffler.serial.ToString());
					UnityEngine.Object.Destroy(muffler.gameObject);
				}
			}
			string freeSerialsText = this.saveManager.GetString(string.Format("{0}.{1}", id, "freeSerials"), "");
			foreach (string removedSerial in removedSerials) {
				storedParts.Remove(removedSerial);
				freeSerialsText = string.Format("{0},{1}", freeSerialsText, removedSerial);
			}
			this.saveManager.SetString(string.Format("{0}.{1}", id, "freeSerials"), freeSerialsText);
			foreach (string mufflerSerial in mufflerSerials) {
				storedParts.Add(mufflerSerial);
			}
			string newStorage = string.Join(",", storedParts.ToArray());
			garageProp.SetString("storage", newStorage);
			this.saveManager.SetByteArray(garageKey, garageProp.Serialize());
			// Parking is reloaded so the garage in memory picks up the changed storage.
			ParkingManager.Instance.Load(id);
		}
		/// <summary>
		/// Reader for version 7, with the same keys as the version 5 and 6 readers.
		/// </summary>
		private void LoadVersion7(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			Profile.time = (double)this.saveManager.GetFloat(id + ".time", 0f);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardSensitivity);
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			ParkingManager.Instance.Load(id);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
			if (this.raceList != null) {
				for (int i = 0; i < this.raceList.Length; i++) {
					string resultKey = this.raceList[i];
					byte[] resultData = this.saveManager.GetByteArray(id + "." + resultKey, null);
					if (resultData != null && resultData.Length != 0) {
						VProp resultProp = new VProp();
						resultProp.Deserialize(resultData);
						RaceResult raceResult = new RaceResult();
						raceResult.SetProp(resultProp);
						this.bestResults.Add(raceResult.Key, raceResult);
					}
				}
			}
		}
		/// <summary>
		/// Back-fills mission progress for saves made before it was stored. Players with a zero
		/// garage counter get nothing. Otherwise Tutorial is marked completed and BuyFirstCar
		/// unfinished, unless one of them is the current mission. BuyFirstCar becomes completed
		/// when the stored best result for a fixed track and race has a position from 1 to 3.
		/// </summary>
		private void UpdateVersion7(string id) {
			MissionControl instance = MissionControl.Instance;
			// Profile.Instance is this same object.
			if (Profile.Instance.GarageCounter == 0) {
				return;
			}
			if (instance.MissionName != "Tutorial") {
				Mission.SaveData tutorialData = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
				tutorialData.lastResult = Mission.Result.COMPLETED;
				instance.completedMissions["Tutorial"] = tutorialData;
			}
			if (instance.MissionName != "BuyFirstCar") {
				Mission.SaveData buyFirstCarData = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
				buyFirstCarData.lastResult = Mission.Result.UNFINISHED;
				instance.completedMissions["BuyFirstCar"] = buyFirstCarData;
				// Example: with the profile named "Ace" the key is "Ace.Redland.TimeLap". Position
				// 2 counts as completed; position 0 or 4 does not.
				string key = this.Name + ".Redland.TimeLap";
				if (Profile.Instance.bestResults.ContainsKey(key)) {
					RaceResult raceResult = Profile.Instance.bestResults[key];
					if (raceResult.position > 0 && raceResult.position <= 3) {
						buyFirstCarData.lastResult = Mission.Result.COMPLETED;
						instance.completedMissions["BuyFirstCar"] = buyFirstCarData;
					}
				}
			}
		}
		/// <summary>
		/// Reader for version 8. It adds gifts, the last storage box, mission counters and
		/// completed missions. It also rewrites float time values as doubles in storage before
		/// reading them.
		/// </summary>
		private void LoadVersion8(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			// The float value is rewritten as a double so the GetDouble below and later readers
			// find a double.
			if (this.saveManager.GetTypeOfKey(id + ".time") == BinaryTypes.Float) {
				float floatTime = this.saveManager.GetFloat(id + ".time", 0f);
				this.saveManager.SetDouble(id + ".time", (double)floatTime);
			}
			Profile.time = this.saveManager.GetDouble(id + ".time", 0.0);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.lastStorageBox = this.saveManager.GetString(id + ".lastStorageBox", "");
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.gifts.Clear();
			string giftsText = this.saveManager.GetString(id + ".gifts", "");
			if (!string.IsNullOrEmpty(giftsText)) {
				this.gifts = new List<string>(giftsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardSensitivity);
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			ParkingManager.Instance.Load(id);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
			if (this.raceList != null) {
				for (int i = 0; i < this.raceList.Length; i++) {
					string resultKey = this.raceList[i];
					byte[] resultData = this.saveManager.GetByteArray(id + "." + resultKey, null);
					if (resultData != null && resultData.Length != 0) {
						VProp resultProp = new VProp();
						resultProp.Deserialize(resultData);
						RaceResult raceResult = new RaceResult();
						raceResult.SetProp(resultProp);
						this.bestResults.Add(raceResult.Key, raceResult);
					}
				}
			}
			MissionControl.Instance.raceMissionPoints = this.saveManager.GetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			MissionControl.Instance.dealerMissionPoints = this.saveManager.GetInt(id + ".dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
			MissionControl.Instance.triggeredMissions = this.saveManager.GetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
			// A float is widened to a double, and text is parsed with the invariant culture.
			if (this.saveManager.GetTypeOfKey(id + ".lastMissionTime") == BinaryTypes.Float) {
				float floatMissionTime = this.saveManager.GetFloat(id + ".lastMissionTime", 0f);
				this.saveManager.SetDouble(id + ".lastMissionTime", (double)floatMissionTime);
			} else if (this.saveManager.GetTypeOfKey(id + ".lastMissionTime") == BinaryTypes.String) {
				float parsedMissionTime;
				if (float.TryParse(this.saveManager.GetString(id + ".lastMissionTime", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out parsedMissionTime)) {
					this.saveManager.SetDouble(id + ".lastMissionTime", (double)parsedMissionTime);
				} else {
					// Unparsable text is deleted so the read below falls back to Profile.time.
					this.saveManager.DeleteKey(id + ".lastMissionTime");
				}
			}
			MissionControl.Instance.LastMissionTime = this.saveManager.GetDouble(id + ".lastMissionTime", Profile.time);
			string completedMissionsText = this.saveManager.GetString(id + ".completedMissions", "");
			string[] completedMissionEntries = null;
			if (!string.IsNullOrEmpty(completedMissionsText)) {
				completedMissionEntries = completedMissionsText.Split(new char[]
				{
					','
				});
			}
			MissionControl.Instance.completedMissions.Clear();
			if (completedMissionEntries != null) {
				for (int i = 0; i < completedMissionEntries.Length; i++) {
					string missionEntry = completedMissionEntries[i];
					string[] entryParts = missionEntry.Split(new char[]
					{
						':'
					});
					int parsedFields = 0;
					int expectedFields = 0;
					if (entryParts.Length == 2) {
						string key = entryParts[0];
						string[] fields = entryParts[1].Split(new char[]
						{
							';'
						});
						Mission.SaveData value = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
						if (fields.Length == 7) {
							expectedFields++;
							int intField;
							if (int.TryParse(fields[0], out intField)) {
								value.successes = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[1], out intField)) {
								value.fails = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[2], out intField)) {
								value.skips = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[3], out intField)) {
								value.timeouts = intField;
								parsedFields++;
							}
							expectedFields++;
							float floatField;
							if (float.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out floatField)) {
								value.lastBegin = floatField;
								parsedFields++;
							}
							expectedFields++;
							if (float.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out floatField)) {
								value.lastEnd = floatField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[6], out intField) && intField >= 0 && intField <= 4) {
								parsedFields++;
								value.lastResult = (Mission.Result)intField;
							}
							if (parsedFields == expectedFields) {
								MissionControl.Instance.completedMissions[key] = value;
							}
						} else {
							value.lastResult = Mission.Result.SKIPPED;
							value.skips = 1;
							MissionControl.Instance.completedMissions[key] = value;
						}
					}
				}
			}
		}
		/// <summary>
		/// Renames two obsolete part names, in every car's part list and in garage storage.
		/// </summary>
		private void UpdateVersion8(string id) {
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (!string.IsNullOrEmpty(carListText)) {
				string[] carNames = carListText.Split(new char[]
				{
					','
				});
				for (int i = 0; i < carNames.Length; i++) {
					string carName = carNames[i];
					string carKey = string.Format("{0}.{1}", id, carName);
					string carPartsText = this.saveManager.GetString(carKey, "");
					if (!string.IsNullOrEmpty(carPartsText)) {
						string[] carParts = carPartsText.Split(new char[]
						{
							','
						});
						if (carParts.Length != 0) {
							for (int j = 0; j < carParts.Length; j++) {
								string partSerial = carParts[j];
								if (!(partSerial == carParts[0])) {
									string compid = string.Format("{0}.{1}", id, partSerial);
									this.UpdateVersion8_VCompUpdater(compid);
								}
							}
						}
					}
				}
			}
			// Garage storage may hold parts that belong to no car.
			string garageKey = string.Format("{0}.parking.garage", id);
			byte[] garageData = this.saveManager.GetByteArray(garageKey, null);
			VProp garageProp = new VProp();
			garageProp.Deserialize(garageData);
			string storage = garageProp.GetString("storage", "");
			if (!string.IsNullOrEmpty(storage)) {
				List<string> storedParts = new List<string>(storage.Split(new char[]
				{
					','
				}));
				foreach (string partSerial in storedParts) {
					string compid = string.Format("{0}.{1}", id, partSerial);
					this.UpdateVersion8_VCompUpdater(compid);
				}
			}
		}
		/// <summary>
		/// Rewrites the record only when one of the two names matched. Other records are left as
		/// they are.
		/// </summary>
		private void UpdateVersion8_VCompUpdater(string compid) {
			byte[] partData = this.saveManager.GetByteArray(compid, null);
			if (partData == null || partData.Length == 0) {
				return;
			}
			VProp partProp = new VProp();
			partProp.Deserialize(partData);
			bool renamed = false;
			string partName = partProp.GetString("name", "");
			if (partName == "DragTire405x24R20") {
				partProp.SetString("name", "DragTire405x47R15");
				renamed = true;
			} else if (partName == "Rim405R20") {
				partProp.SetString("name", "RimSlotsMag405R15");
				renamed = true;
			}
			if (renamed) {
				this.saveManager.SetByteArray(compid, partProp.Serialize());
				return;
			}
		}
		private void LoadVersion_9_to_10(string id) {
			Driver player = GM.Instance.Player;
			if (player == null) {
				return;
			}
			VFactory.Instance.Reset();
			this.Name = this.saveManager.GetString(id + ".name", "");
			Profile.driveCamera = this.saveManager.GetString(id + ".driveCamera", "");
			Profile.gender = (Gender)this.saveManager.GetInt(id + ".gender", 0);
			this.skill = (Driver.Skills)this.saveManager.GetInt(id + ".skill", 0);
			this.skillpoints = this.saveManager.GetInt(id + ".skillpoints", 0);
			this.racepoints = this.saveManager.GetInt(id + ".racepoints", 0);
			this.mechanicpoints = this.saveManager.GetInt(id + ".mechanicpoints", 0);
			this.dealerpoints = this.saveManager.GetInt(id + ".dealerpoints", 0);
			Profile.gold = this.saveManager.GetInt(id + ".gold", 0);
			Profile.silver = this.saveManager.GetInt(id + ".silver", 0);
			Profile.bronze = this.saveManager.GetInt(id + ".bronze", 0);
			Profile.time = this.saveManager.GetDouble(id + ".time", 0.0);
			this.cameraIndex = this.saveManager.GetInt(id + ".cameraIndex", 0);
			Profile.volume = this.saveManager.GetFloat(id + ".volume", 0f);
			Profile.sfxVolume = this.saveManager.GetFloat(id + ".sfxvolume", 0f);
			Profile.menuMusicVolume = this.saveManager.GetFloat(id + ".menumusicvolume", 0f);
			Profile.raceMusicVolume = this.saveManager.GetFloat(id + ".racemusicvolume", 0f);
			this.autoShifter = (this.saveManager.GetInt(id + ".shifter", 0) == 1);
			this.showedRevision = this.saveManager.GetInt(id + ".showedRevision", 0);
			Profile.VisualQualitySettings.fullscreenToggle = this.saveManager.GetInt(id + ".fullscreen", 1);
			this.playerCargoSerial = this.saveManager.GetInt(id + ".playerCargoSerial", 0);
			this.playerPetrolCanSerial = this.saveManager.GetInt(id + ".playerPetrolCanSerial", 0);
			Profile.lastMode = this.saveManager.GetString(id + ".lastMode", "");
			this.lastStorageBox = this.saveManager.GetString(id + ".lastStorageBox", "");
			this.friends.Clear();
			string friendsText = this.saveManager.GetString(id + ".friends", "");
			if (!string.IsNullOrEmpty(friendsText)) {
				this.friends = new List<string>(friendsText.Split(new char[]
				{
					','
				}));
			}
			this.gifts.Clear();
			string giftsText = this.saveManager.GetString(id + ".gifts", "");
			if (!string.IsNullOrEmpty(giftsText)) {
				this.gifts = new List<string>(giftsText.Split(new char[]
				{
					','
				}));
			}
			this.beatenUpRacers.Clear();
			string beatenUpRacersText = this.saveManager.GetString(id + ".beatenUpRacers", "");
			if (!string.IsNullOrEmpty(beatenUpRacersText)) {
				this.beatenUpRacers = new List<string>(beatenUpRacersText.Split(new char[]
				{
					','
				}));
			}
			this.prizeCars.Clear();
			string prizeCarsText = this.saveManager.GetString(id + ".prizeCars", "");
			if (!string.IsNullOrEmpty(prizeCarsText)) {
				this.prizeCars = new List<string>(prizeCarsText.Split(new char[]
				{
					','
				}));
			}
			this.places.Clear();
			string placesText = this.saveManager.GetString(id + ".places", "");
			if (!string.IsNullOrEmpty(placesText)) {
				this.places = new List<string>(placesText.Split(new char[]
				{
					','
				}));
			}
			player.RemoveCars();
			PlayerController.KeymapSettings = this.saveManager.GetString(id + ".keymaps", "");
			Profile.VisualQualitySettings.currentQualityLevel = this.saveManager.GetInt(id + ".currentQualityLevel", 0);
			Profile.VisualQualitySettings.currentScreenWidth = this.saveManager.GetInt(id + ".currentResolutionWidth", 0);
			Profile.VisualQualitySettings.currentScreenHeight = this.saveManager.GetInt(id + ".currentResolutionHeight", 0);
			Profile.VisualQualitySettings.currentAntialiasLevel = this.saveManager.GetInt(id + ".currentAntialiasLevel", 0);
			Profile.VisualQualitySettings.vSyncToggle = this.saveManager.GetInt(id + ".vSyncToggle", 0);
			Profile.VisualQualitySettings.drawDistance = this.saveManager.GetFloat(id + ".drawDistance", 0f);
			Profile.KeyboardDeadzone = this.saveManager.GetFloat(id + ".k_deadzone", 0f);
			Profile.JoystickDeadzone = this.saveManager.GetFloat(id + ".j_deadzone", 0f);
			Profile.JoystickAxisSensitivity = this.saveManager.GetFloat(id + ".j_sensitivity", 0f);
			Profile.keyboardSensitivity = this.saveManager.GetFloat(id + ".steering_sensitivity", 0f);
			Profile.keyboardGamma = this.saveManager.GetFloat(id + ".steering_gamma", 0f);
			Profile.joystickSensitivity = this.saveManager.GetFloat(id + ".joystick_steering_sensitivity", Profile.keyboardSensitivity);
			Profile.joystickGamma = this.saveManager.GetFloat(id + ".joystick_steering_gamma", Profile.keyboardSensitivity);
			Profile.SteeringSensitivity = Profile.keyboardSensitivity;
			Profile.SteeringGamma = Profile.keyboardGamma;
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (carListText != null && carListText.Length > 0) {
				this.carList = new List<string>(carListText.Split(new char[]
				{
					','
				}));
			}
			this.ActiveCar = this.saveManager.GetString(id + ".activecar", "");
			MissionControl.Instance.MissionName = this.saveManager.GetString(id + ".missionName", "");
			MissionControl.Instance.MissionData = this.saveManager.GetByteArray(id + ".missionData", null);
			Profile.UseHShift = (this.saveManager.GetInt(id + ".useHShift", 0) == 1);
			Profile.DirectSteering = (this.saveManager.GetInt(id + ".directSteering", 0) == 1);
			VFactory.Instance.FreeSerials = this.saveManager.GetString(id + ".freeSerials", "");
			VFactory.Instance.SerialCounter = this.saveManager.GetInt(id + ".serialCounter", 0);
			VFactory.Instance.Version = this.saveManager.GetInt(id + ".factoryVersion", 0);
			this.garageCounter = this.saveManager.GetInt(id + ".garageCounter", 0);
			ParkingManager.Instance.Load(id);
			string resultsText = this.saveManager.GetString(id + ".results", "");
			if (resultsText != null && resultsText.Length > 0) {
				this.raceList = resultsText.Split(new char[]
				{
					','
				});
			}
			this.bestResults.Clear();
			if (this.raceList != null) {
				for (int i = 0; i < this.raceList.Length; i++) {
					string resultKey = this.raceList[i];
					byte[] resultData = this.saveManager.GetByteArray(id + "." + resultKey, null);
					if (resultData != null && resultData.Length != 0) {
						VProp resultProp = new VProp();
						resultProp.Deserialize(resultData);
						RaceResult raceResult = new RaceResult();
						raceResult.SetProp(resultProp);
						this.bestResults.Add(raceResult.Key, raceResult);
					}
				}
			}
			MissionControl.Instance.raceMissionPoints = this.saveManager.GetInt(id + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			MissionControl.Instance.dealerMissionPoints = this.saveManager.GetInt(id + ".dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
			MissionControl.Instance.triggeredMissions = this.saveManager.GetInt(id + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
			MissionControl.Instance.LastMissionTime = this.saveManager.GetDouble(id + ".lastMissionTime", Profile.time);
			string completedMissionsText = this.saveManager.GetString(id + ".completedMissions", "");
			string[] completedMissionEntries = null;
			if (!string.IsNullOrEmpty(completedMissionsText)) {
				completedMissionEntries = completedMissionsText.Split(new char[]
				{
					','
				});
			}
			MissionControl.Instance.completedMissions.Clear();
			if (completedMissionEntries != null) {
				for (int i = 0; i < completedMissionEntries.Length; i++) {
					string missionEntry = completedMissionEntries[i];
					string[] entryParts = missionEntry.Split(new char[]
					{
						':'
					});
					int parsedFields = 0;
					int expectedFields = 0;
					if (entryParts.Length == 2) {
						string key = entryParts[0];
						string[] fields = entryParts[1].Split(new char[]
						{
							';'
						});
						Mission.SaveData value = new Mission.SaveData(0, 0, 0, 0, 0f, 0f, Mission.Result.FAILED);
						if (fields.Length == 7) {
							expectedFields++;
							int intField;
							if (int.TryParse(fields[0], out intField)) {
								value.successes = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[1], out intField)) {
								value.fails = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[2], out intField)) {
								value.skips = intField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[3], out intField)) {
								value.timeouts = intField;
								parsedFields++;
							}
							expectedFields++;
							float floatField;
							if (float.TryParse(fields[4], NumberStyles.Float, CultureInfo.InvariantCulture, out floatField)) {
								value.lastBegin = floatField;
								parsedFields++;
							}
							expectedFields++;
							if (float.TryParse(fields[5], NumberStyles.Float, CultureInfo.InvariantCulture, out floatField)) {
								value.lastEnd = floatField;
								parsedFields++;
							}
							expectedFields++;
							if (int.TryParse(fields[6], out intField) && intField >= 0 && intField <= 4) {
								parsedFields++;
								value.lastResult = (Mission.Result)intField;
							}
							if (parsedFields == expectedFields) {
								MissionControl.Instance.completedMissions[key] = value;
							}
						} else {
							value.lastResult = Mission.Result.SKIPPED;
							value.skips = 1;
							MissionControl.Instance.completedMissions[key] = value;
						}
					}
				}
			}
		}
		/// <summary>
		/// Renames one obsolete tyre name in car parts and garage storage, in the same way as
		/// UpdateVersion8.
		/// </summary>
		private void UpdateVersion9(string id) {
			string carListText = this.saveManager.GetString(id + ".carlist", "");
			if (!string.IsNullOrEmpty(carListText)) {
				string[] carNames = carListText.Split(new char[]
				{
					','
				});
				for (int i = 0; i < carNames.Length; i++) {
					string carName = carNames[i];
					string carKey = string.Format("{0}.{1}", id, carName);
					string carPartsText = this.saveManager.GetString(carKey, "");
					if (!string.IsNullOrEmpty(carPartsText)) {
						string[] carParts = carPartsText.Split(new char[]
						{
							','
						});
						if (carParts.Length != 0) {
							for (int j = 0; j < carParts.Length; j++) {
								string partSerial = carParts[j];
								if (!(partSerial == carParts[0])) {
									string compid = string.Format("{0}.{1}", id, partSerial);
									this.UpdateVersion9_VCompUpdater(compid);
								}
							}
						}
					}
				}
			}
			string garageKey = string.Format("{0}.parking.garage", id);
			byte[] garageData = this.saveManager.GetByteArray(garageKey, null);
			VProp garageProp = new VProp();
			garageProp.Deserialize(garageData);
			string storage = garageProp.GetString("storage", "");
			if (!string.IsNullOrEmpty(storage)) {
				List<string> storedParts = new List<string>(storage.Split(new char[]
				{
					','
				}));
				foreach (string partSerial in storedParts) {
					string compid = string.Format("{0}.{1}", id, partSerial);
					this.UpdateVersion9_VCompUpdater(compid);
				}
			}
		}
		/// <summary>
		/// Rewrites the record only when the name matched.
		/// </summary>
		private void UpdateVersion9_VCompUpdater(string compid) {
			byte[] partData = this.saveManager.GetByteArray(compid, null);
			if (partData == null || partData.Length == 0) {
				return;
			}
			VProp partProp = new VProp();
			partProp.Deserialize(partData);
			bool renamed = false;
			if (partProp.GetString("name", "") == "DragTire340x29R20") {
				partProp.SetString("name", "SlickTire340x29R20");
				renamed = true;
			}
			if (renamed) {
				this.saveManager.SetByteArray(compid, partProp.Serialize());
				return;
			}
		}
		/// <summary>
		/// Reads the stored balance as a float. Deleting the key before setting it makes the stored
		/// type a double. Example: a float 1234.5 becomes the double 1234.5, both in memory and in
		/// storage.
		/// </summary>
		private void UpdateVersion10(string id) {
			string balanceKey = id + ".balance";
			Profile.balance = (double)this.saveManager.GetFloat(balanceKey, 0f);
			this.saveManager.DeleteKey(balanceKey);
			this.saveManager.SetDouble(balanceKey, Profile.balance);
		}
		/// <summary>
		/// Writes the whole slot, the global build, language and selection keys, the current car,
		/// parking, treasures, best results, missions and boxes, then commits the store. It does
		/// nothing while the player is busy or when no store exists. -1 targets the current slot.
		/// </summary>
		public void Save(int index = -1) {
			if (GM.Instance.Player.Busy || this.saveManager == null) {
				return;
			}
			string profileID = this.GetProfileID(index);
			// Reset before writing, so the stored camera index is 0.
			this.cameraIndex = 0;
			// These three keys are global and shared by every slot. The first is read by
			// CheckBuildVersion and the last by savedIndex.
			this.saveManager.SetString("build.version", GM.VersionNumber);
			// Reading currentLang here resolves it first if it is still NONE.
			this.saveManager.SetString("language", this.currentLang.ToString());
			this.saveManager.SetInt("selectedIndex", this.Index);
			this.saveManager.SetInt(profileID + ".showedRevision", this.showedRevision);
			// Always stamps the current version, which LoadProfile uses next time to choose the
			// reader.
			this.saveManager.SetInt(profileID + ".version", Profile.saveVersion);
			this.saveManager.SetString(profileID + ".name", this.name);
			this.saveManager.SetString(profileID + ".driveCamera", Profile.driveCamera);
			this.saveManager.SetInt(profileID + ".gender", (int)Profile.gender);
			this.saveManager.SetInt(profileID + ".skill", (int)this.skill);
			this.saveManager.SetInt(profileID + ".skillpoints", this.skillpoints);
			this.saveManager.SetInt(profileID + ".racepoints", this.racepoints);
			this.saveManager.SetInt(profileID + ".mechanicpoints", this.mechanicpoints);
			this.saveManager.SetInt(profileID + ".dealerpoints", this.dealerpoints);
			this.saveManager.SetInt(profileID + ".gold", Profile.gold);
			this.saveManager.SetInt(profileID + ".silver", Profile.silver);
			this.saveManager.SetInt(profileID + ".bronze", Profile.bronze);
			// Time and mission time are written as doubles, which readers from version 8 on
			// expect.
			this.saveManager.SetDouble(profileID + ".time", Profile.time);
			this.saveManager.SetDouble(profileID + ".lastMissionTime", MissionControl.Instance.LastMissionTime);
			this.saveManager.SetInt(profileID + ".raceMissionPoints", MissionControl.Instance.raceMissionPoints);
			this.saveManager.SetInt(profileID + ".dealerMissionPoints", MissionControl.Instance.dealerMissionPoints);
			this.saveManager.SetInt(profileID + ".triggeredMissions", MissionControl.Instance.triggeredMissions);
			this.saveManager.SetInt(profileID + ".cameraIndex", this.cameraIndex);
			this.saveManager.SetFloat(profileID + ".volume", Profile.volume);
			this.saveManager.SetFloat(profileID + ".sfxvolume", Profile.sfxVolume);
			this.saveManager.SetFloat(profileID + ".menumusicvolume", Profile.menuMusicVolume);
			this.saveManager.SetFloat(profileID + ".racemusicvolume", Profile.raceMusicVolume);
			this.saveManager.SetFloat(profileID + ".drawDistance", Profile.VisualQualitySettings.drawDistance);
			this.saveManager.SetDouble(profileID + ".balance", Profile.balance);
			this.saveManager.SetFloat(profileID + ".petrolInCan", this.petrolInCan);
			// Lists are joined with ','. Readers split on the same character.
			this.saveManager.SetString(profileID + ".friends", string.Join(",", this.friends.ToArray()));
			this.saveManager.SetString(profileID + ".gifts", string.Join(",", this.gifts.ToArray()));
			this.saveManager.SetString(profileID + ".beatenUpRacers", string.Join(",", this.beatenUpRacers.ToArray()));
			this.saveManager.SetString(profileID + ".places", string.Join(",", this.places.ToArray()));
			this.saveManager.SetInt(profileID + ".shifter", this.autoShifter ? 1 : 0);
			this.saveManager.SetFloat(profileID + ".k_deadzone", Profile.KeyboardDeadzone);
			this.saveManager.SetFloat(profileID + ".j_deadzone", Profile.JoystickDeadzone);
			this.saveManager.SetFloat(profileID + ".j_sensitivity", Profile.JoystickAxisSensitivity);
			this.saveManager.SetFloat(profileID + ".steering_sensitivity", Profile.keyboardSensitivity);
			this.saveManager.SetFloat(profileID + ".steering_gamma", Profile.keyboardGamma);
			this.saveManager.SetFloat(profileID + ".joystick_steering_sensitivity", Profile.joystickSensitivity);
			this.saveManager.SetFloat(profileID + ".joystick_steering_gamma", Profile.joystickGamma);
			this.saveManager.SetFloat(profileID + ".joystick_steering_maxrotation", this.joyMaxSteeringWheelRotation);
			this.saveManager.SetString(profileID + ".missionName", MissionControl.Instance.MissionName);
			this.saveManager.SetByteArray(profileID + ".missionData", MissionControl.Instance.MissionData);
			this.saveManager.SetString(profileID + ".freeSerials", VFactory.Instance.FreeSerials);
			this.saveManager.SetInt(profileID + ".serialCounter", VFactory.Instance.SerialCounter);
			this.saveManager.SetInt(profileID + ".factoryVersion", VFactory.Instance.Version);
			this.saveManager.SetInt(profileID + ".garageCounter", this.garageCounter);
			this.saveManager.SetInt(profileID + ".currentQualityLevel", Profile.VisualQualitySettings.currentQualityLevel);
			this.saveManager.SetInt(profileID + ".currentResolutionWidth", Profile.VisualQualitySettings.currentScreenWidth);
			this.saveManager.SetInt(profileID + ".currentResolutionHeight", Profile.VisualQualitySettings.currentScreenHeight);
			this.saveManager.SetInt(profileID + ".currentAntialiasLevel", Profile.VisualQualitySettings.currentAntialiasLevel);
			this.saveManager.SetInt(profileID + ".vSyncToggle", Profile.VisualQualitySettings.vSyncToggle);
			this.saveManager.SetInt(profileID + ".fullscreen", Profile.VisualQualitySettings.fullscreenToggle);
			this.saveManager.SetInt(profileID + ".atmosphere", Profile.VisualQualitySettings.atmosphere ? 1 : 0);
			this.saveManager.SetFloat(profileID + ".cockpitCameraFoV", this.cockpitCameraFoV);
			this.saveManager.SetInt(profileID + ".targetFPS", this.targetFPS);
			// Keymaps are taken fresh from PlayerController rather than from a stored string.
			this.saveManager.SetString(profileID + ".keymaps", PlayerController.CreateSaveData());
			this.saveManager.SetInt(profileID + ".useHShift", Profile.UseHShift ? 1 : 0);
			this.saveManager.SetInt(profileID + ".directSteering", Profile.DirectSteering ? 1 : 0);
			this.saveManager.SetInt(profileID + ".playerCargoSerial", this.playerCargoSerial);
			this.saveManager.SetInt(profileID + ".playerPetrolCanSerial", this.playerPetrolCanSerial);
			this.saveManager.SetString(profileID + ".lastMode", Profile.lastMode);
			this.saveManager.SetString(profileID + ".lastStorageBox", this.lastStorageBox);
			// Builds the same comma list that string.Join would.
			string prizeCarsText = "";
			if (this.prizeCars != null) {
				foreach (string prizeCar in this.prizeCars) {
					prizeCarsText += ((prizeCarsText.Length == 0) ? prizeCar : ("," + prizeCar));
				}
			}
			this.saveManager.SetString(profileID + ".prizeCars", prizeCarsText);
			string carListText = "";
			if (this.carList != null) {
				foreach (string carName in this.carList) {
					carListText += ((carListText.Length == 0) ? carName : ("," + carName));
				}
			}
			// ActiveCar is replaced by the name of the player's current car, or an empty string
			// when the player has none.
			this.ActiveCar = ((GM.Instance.Player.car != null) ? GM.Instance.Player.car.Name : "");
			this.saveManager.SetString(profileID + ".carlist", carListText);
			this.saveManager.SetString(profileID + ".activecar", this.ActiveCar);
			// The current car's parts are saved through VFactory, under the profile id the factory
			// is pointing at.
			if (GM.Instance.Player.car != null) {
				VFactory.Instance.Save(GM.Instance.Player.car, false);
			}
			ParkingManager.Instance.Save(profileID);
			TreasureManager.Instance.Save(profileID);
			string resultsText = "";
			// Each result is stored under its key, and the keys are joined with ',' into
			// ".results", which the readers split.
			foreach (KeyValuePair<string, RaceResult> resultEntry in this.bestResults) {
				string key = resultEntry.Key;
				RaceResult result = resultEntry.Value;
				this.saveManager.SetByteArray(profileID + "." + key, result.GetProp().Serialize());
				if (resultsText.Length > 0) {
					resultsText += ",";
				}
				resultsText += key;
			}
			this.saveManager.SetString(profileID + ".results", resultsText);
			// Example entry: "Tutorial:1;0;0;0;12.5;30;2". Entries are joined with ',' and split
			// on ':' and ';' when read back.
			string completedMissionsText = "";
			foreach (KeyValuePair<string, Mission.SaveData> missionEntry in MissionControl.Instance.completedMissions) {
				string missionKey = missionEntry.Key;
				Mission.SaveData saveData = missionEntry.Value;
				if (completedMissionsText.Length > 0) {
					completedMissionsText += ",";
				}
				// Written with the invariant culture, as the loader parses these floats.
				string fieldsText = string.Format(CultureInfo.InvariantCulture, "{0};{1};{2};{3};{4};{5};{6}", new object[]
				{
					saveData.successes,
					saveData.fails,
					saveData.skips,
					saveData.timeouts,
					saveData.lastBegin,
					saveData.lastEnd,
					(int)saveData.lastResult
				});
				completedMissionsText += string.Format("{0}:{1}", missionKey, fieldsText);
			}
			this.saveManager.SetString(profileID + ".completedMissions", completedMissionsText);
			// Pairs are written as "customBox.0,Tools;customBox.1,Spares", the format the readers
			// split on ';' and then ','.
			string customBoxesText = "";
			foreach (KeyValuePair<string, string> box in this.customBoxes) {
				if (customBoxesText.Length > 0) {
					customBoxesText += ";";
				}
				string boxEntry = string.Format("{0},{1}", box.Key, box.Value);
				customBoxesText += boxEntry;
			}
			this.saveManager.SetString(profileID + ".customBoxes", customBoxesText);
			this.saveManager.SetInt(profileID + ".customBoxId", this.customBoxId);
			this.saveManager.DeleteKey(profileID + ".items");
			this.saveManager.DeleteKey(profileID + ".petrolInCan");
			// Commits everything written above to storage in one call.
			this.saveManager.Save();
		}
	}
}
