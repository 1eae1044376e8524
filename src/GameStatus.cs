/*
 * Holds the game's settings and current save, runs the day clock and the menu picture cycle, and
 * drives the menus, sounds and dialogue panel. Start looks up the child UI objects. Init then
 * loads the settings, applies quality and resolution, loads the save slot and gives each Sound its
 * own AudioSource. The settings handlers write the settings field to disk through SaveFile as soon
 * as they change it. The save field is replaced by Load and written by saveGame. ShowMenu is the
 * shared switch: it sets pause, time scale, cursor and cameras, and hides the submenus.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;

public class GameStatus : MonoBehaviour {
	public Settings settings;
	public SaveData save;
	
	public PrefabManager prefabs;
	
	public Munu player;
	public Sound[] sounds;

	public Transform timeSystem;
	public UnityEvent volumeChanged;
	
	[HideInInspector]
	public bool paused;

	public TextMeshProUGUI hint;

	GameObject resume, menu, newGameMenu, settingsMenu, controlsMenu, loadMenu, dialogueMenu;
	TextMeshProUGUI fpsDisplay, version, quality, resolution;

	Camera playerCam, menuCam;
	MeshGenerator meshGen;
	
	/// <summary>
	/// dayTimeSpeed is the number of fixed steps per degree of daytime. With 100, the sun turns
	/// 1/100 degree each step and save.daytime gains one every 100 steps, so the two stay in step.
	/// </summary>
	int timer, dayTimeSpeed = 100;

	int fpsTimer;
	float fpsDelta;
	
	Image menuImage, loadingImage;
	Sprite[] images;
	int currentImage;

	/// <summary>
	/// Keys are the difficulty values shown in the load menu. OpenLoad looks up a slot's difficulty
	/// here, so any stored value other than these three throws, while a difficulty of 0 is shown as
	/// "New Game" and never looked up.
	/// </summary>
	Dictionary<float, string> diffLevels = new Dictionary<float, string>{{0.5f, "easy"}, {1f, "normal"}, {2f, "hard"}};
	/// <summary>
	/// settings.resolution indexes this array. Entry 0 means the display's own size, and every
	/// other entry keeps the "width x height" form that setResolution splits and parses.
	/// </summary>
	string[] resolutions = new string[] {"native", "640 x 480", "800 x 600", "1024 x 768", "1152 x 864", "1280 x 720", "1280 x 800", "1280 x 1024", "1366 x 768", "1440 x 900", "1600 x 900", "1680 x 1050", "1920 x 1080", "1920 x 1200", "2560 x 1080", "2560 x 1440", "2560 x 1600", "3440 x 1440", "3840 x 1600", "3840 x 2160", "5120 x 1440", "5120 x 2880", "7680 x 4320"};
	List<DialogueOption> dialogueOptions;
    
	// Start is called before the first frame update
	void Start() {
		Debug.Log("awake status");
		
		menuCam = transform.Find("MenuCamera").GetComponent<Camera>();
		playerCam = Camera.main;

		menu = transform.Find("Menu").gameObject;
		resume = menu.transform.Find("Container").Find("Resume").gameObject;
		newGameMenu = transform.Find("NewGame").gameObject;
		settingsMenu = transform.Find("Settings").gameObject;
		controlsMenu = transform.Find("Controls").gameObject;
		loadMenu = transform.Find("Load").gameObject;
		dialogueMenu = transform.Find("Dialogue").gameObject;
		
		menuImage = menu.transform.Find("Image").GetComponent<Image>();
		loadingImage = transform.Find("Loading").Find("Image").GetComponent<Image>();

		fpsDisplay = transform.Find("FPS").GetComponent<TextMeshProUGUI>();

		hint = transform.Find("Hint").GetComponent<TextMeshProUGUI>();
		version = transform.Find("Version").GetComponent<TextMeshProUGUI>();
		
		quality = settingsMenu.transform.Find("Container").Find("Quality").Find("Selected").GetComponent<TextMeshProUGUI>();
		resolution = settingsMenu.transform.Find("Container").Find("Resolution").Find("Selected").GetComponent<TextMeshProUGUI>();
		
		player = FindObjectOfType<Munu>();
		meshGen = FindObjectOfType<MeshGenerator>();

		// LoadImages needs menuImage and loadingImage. Init needs the other references found
		// above, including meshGen for Load.
		LoadImages();
		Init();
	}

	void FixedUpdate() {
		timer++;
		timeSystem.Rotate(1f / dayTimeSpeed , 0, 0);
		
		if (timer % dayTimeSpeed == 0) {

			save.daytime++;
			// Keeps daytime in 0..359 degrees, the value Load passes to Rotate.
			if (save.daytime >= 360) {
				save.daytime = 0;
			}
		}
		
		// The picture changes every 10 * 60 fixed steps, and the index wraps through the four
		// sprites LoadImages loaded. This counter and the day clock both stop while the menu sets
		// timeScale to 0, since FixedUpdate then does not run.
		if (timer % (10 * 60) == 0) {
			currentImage = (currentImage + 1) % 4;
			ChangeImage();
		}
	}

	void Update() {
		if (settings.showFPS) {
			fpsTimer++;
			fpsDelta += Time.unscaledDeltaTime;
			if (fpsTimer % 60 == 0) {
				// Averages over 60 frames: 60 divided by their summed unscaled times, so 60 frames
				// taking 0.5 s show 120. Unscaled time keeps the count right while the game is
				// paused.
				float fps = 60f / fpsDelta;
				fpsDisplay.text = Mathf.RoundToInt(fps).ToString();
				fpsDelta = 0;
				fpsTimer = 0;
			}
		}
	}

	void Init() {
		version.text = "Vill v" + Application.version;

		// Settings must be loaded before the quality, resolution and FPS calls below, which read
		// them and save them back.
		settings = SaveFile.LoadSettings(); //get from save or use default settings
		
		QualitySettings.SetQualityLevel(settings.quality);
		setResolution();
		
		playerCam.allowDynamicResolution = true;
		showFPS(settings.showFPS);

		Load(settings.saveSlot);
		
		//sounds
		foreach (Sound s in sounds) {
			// Each Sound gets its own AudioSource on this object. GetSoundSource hands that source
			// back, so the sound methods only work after Init has run.
			s.source = gameObject.AddComponent<AudioSource>();
			s.source.clip = s.clip;
			s.source.volume = s.volume;
			s.source.loop = s.loop;
		}
	}
	void LoadImages() {
		images = new Sprite[4];
		for(int i = 0; i < 4; i++) {
			images[i] = Resources.Load<Sprite>("Impressions/" + i);
		}
		ChangeImage();
	}

	void ChangeImage() {
		menuImage.sprite = images[currentImage];
		loadingImage.sprite = images[currentImage];
	}

	public void saveGame() {
		SaveFile.Save(save, settings.saveSlot);
		print("GAME SAVED");
	}

	public void saveSettings() {
		SaveFile.SaveSettings(settings);
	}

	//SOUND STUFF
	public void PlaySound(string name) {
		AudioSource s = GetSoundSource(name);

		if (s) s.Play();
	}
	
	public void StopSound(string name) {
		AudioSource s = GetSoundSource(name);

		if (s && s.isPlaying) s.Stop();
	}

	public bool IsSoundPlaying(string name) {
		AudioSource s = GetSoundSource(name);
		return s && s.isPlaying;
	}

	AudioSource GetSoundSource(string name) {
		// Array.Find returns the first Sound whose name matches, or null when none does; that null
		// is logged here and then ignored by the callers.
		Sound s = Array.Find(sounds, sound => sound.name == name);
		if (s == null) {
			Debug.LogWarning("Sound " + name + " not found!");
			return null;
		}
		return s.source;
	}


	//PROGRESSION STUFF
	public void unlockPortal() {
		FindObjectOfType<Portal>().open();
	}

	public void nextLevel() {
		hint.text = "";
		// A new seed in 0..999999 is stored before generation starts. The level count and the save
		// are written afterward.
		save.seed = UnityEngine.Random.Range(0, 1000000);
		player.Save();
		StartCoroutine(meshGen.Generate());
		save.level++;
		saveGame();
	}

	//MENU STUFF
	public void Escape(InputAction.CallbackContext ctx) {
		// Escape is ignored while the new-game, loading or dialogue panel is up, so the pause menu
		// can't cover or close them.
		if (ctx.performed && !newGameMenu.activeSelf && !meshGen.loadingUI.gameObject.activeSelf && !dialogueMenu.activeSelf) {
			ShowMenu(!paused);
		}
	}

	public void NewGame() {
		ShowMenu(true);
		newGameMenu.SetActive(true);
	}

	public void SelectDifficulty(float difficulty) {
		save.difficulty = difficulty;
		saveGame();
		ShowMenu(false);
	}
	public void ResumeGame() {
		ShowMenu(false);
	}

	public void Pause(bool pause) {
		paused = pause;

		if (pause) {
			Cursor.lockState = CursorLockMode.None;
		}
		else {
			Cursor.lockState = CursorLockMode.Locked;
		}
	}

	public void ShowMenu(bool open) {
		Pause(open);
		// A time scale of 0 halts FixedUpdate, freezing the day clock and Blob movement while the
		// menu is open.
		Time.timeScale = open ? 0 : 1;
		menu.SetActive(open);
		playerCam.enabled = !open;
		menuCam.enabled = open;

		newGameMenu.SetActive(false);
		loadMenu.SetActive(false);
		settingsMenu.SetActive(false);
		controlsMenu.SetActive(false);
		dialogueMenu.SetActive(false);
		// Selecting Resume gives keyboard and gamepad navigation a starting point.
		if (open)
			EventSystem.current.SetSelectedGameObject(resume);
	}

	public void OpenLoad() {
		menu.SetActive(false);
		loadMenu.SetActive(true);
		
		// Three slots are shown as "Save Slot 1" to "Save Slot 3", each with a matching "Delete"
		// button. The active slot is coloured red, takes the selection and has its delete button
		// hidden.
		for (int i = 0; i < 3; i++) {
			SaveData data = SaveFile.Load(i);
			Transform slot = loadMenu.transform.Find("Save Slot " + (i + 1));
			
			Image slotImage = slot.GetComponent<Image>();
			TextMeshProUGUI slotText = slot.GetComponentInChildren<TextMeshProUGUI>();
			
			GameObject slotDelete = loadMenu.transform.Find("Delete " + (i + 1)).gameObject;

			if (settings.saveSlot == i) {
				slotImage.color = Color.red;
				EventSystem.current.SetSelectedGameObject(slot.gameObject);
				slotDelete.SetActive(false);
			}
			else {
				slotImage.color = new Color(0.117f, 0.117f, 0.117f);
				slotDelete.SetActive(true);
			}

			if (data.difficulty == 0) {
				slotText.text = "New Game";
			}
			else {
				slotText.text = data.timestamp + "\nDifficulty: " + diffLevels[data.difficulty] + "\nSeed: " + data.seed + "\nLevel: " + data.level;
			}
		} 
	}

	public void Load(int slot) {
		// Init calls this at startup with the stored slot. The slot is written to settings first,
		// so saveGame later writes to the same slot.
		settings.saveSlot = slot;
		saveSettings();

		// The sun turns back by the daytime of the save it leaves.
		timeSystem.Rotate(-save.daytime, 0, 0);
		// The save is swapped between the two rotations, so the sun ends at the new save's
		// daytime. Example: leaving daytime 90 for a save at 30 turns the sun by -90 and then by
		// +30.
		save = SaveFile.Load(settings.saveSlot);
		timeSystem.Rotate(save.daytime, 0, 0);

		ShowMenu(false);

		StartCoroutine(meshGen.Generate());
	}

	public void Delete(int slot) {
		SaveFile.Delete(slot);
		// The slot list is redrawn from disk after the delete.
		OpenLoad();
	}

	public void CloseLoad() {
		menu.SetActive(true);
		loadMenu.SetActive(false);
		
		EventSystem.current.SetSelectedGameObject(resume);
	}

	public void OpenSettings() {
		menu.SetActive(false);
		settingsMenu.SetActive(true);

		Transform container = settingsMenu.transform.Find("Container");

		Toggle showFPS = container.transform.Find("ShowFPS").GetComponent<Toggle>();
		showFPS.isOn = settings.showFPS;

		container.transform.Find("Fullscreen").GetComponent<Toggle>().isOn = settings.fullScreen;
		container.transform.Find("LookSens").GetComponent<Slider>().value = settings.lookSens;
		quality.text = QualitySettings.names[settings.quality];
		resolution.text = resolutions[settings.resolution];
		container.transform.Find("Brightness").GetComponent<Slider>().value = settings.brightness;
		container.transform.Find("SoundVol").GetComponent<Slider>().value = settings.soundVol;
		container.transform.Find("MusicVol").GetComponent<Slider>().value = settings.musicVol;

		EventSystem.current.SetSelectedGameObject(showFPS.gameObject);
	}
	
	public void showFPS(bool show) {
		settings.showFPS = show;
		transform.Find("FPS").gameObject.SetActive(settings.showFPS);

		saveSettings();
	}

	public void setMaxFPS(int fps) {
		Application.targetFrameRate = fps;
	}

	public void changeLookSens(float sens) {
		settings.lookSens = sens;
		saveSettings();
	}
	
	public void enableFullscreen(bool enabled) {
		Screen.fullScreen = enabled;
		settings.fullScreen = enabled;

		// Resolution is reapplied only on entering full screen; leaving it just clears the flag.
		if(enabled) setResolution();

		saveSettings();
	}

	public void prevResolution() {
		// Both resolution steppers stop at the ends of the array instead of wrapping.
		if (settings.resolution > 0) {
			settings.resolution--;
			setResolution();
		}
	}

	public void nextResolution() {
		if (settings.resolution < resolutions.Length - 1) {
			settings.resolution++;
			setResolution();
		}
	}

	void setResolution() {
		resolution.text = resolutions[settings.resolution];

		int width = Display.main.systemWidth;
		int height = Display.main.systemHeight;
		// Example: index 12 gives "1920 x 1080", which splits into 1920 and 1080. Index 0 keeps
		// the display's system size.
		if (settings.resolution != 0) {
			string[] dimensions = resolution.text.Split(" x ");
			width = int.Parse(dimensions[0]);
			height = int.Parse(dimensions[1]);
			
		}
		
		Screen.SetResolution(width, height, settings.fullScreen);

		saveSettings();
	}
	
	public void increaseQuality() {
		// Quality steps between 0 and the last entry of QualitySettings.names.
		if (settings.quality < QualitySettings.names.Length - 1) {
			settings.quality++;
			setQuality();
		}
	}

	public void decreaseQuality() {
		if (settings.quality > 0) {
			settings.quality--;
			setQuality();
		}
	}

	void setQuality() {
		QualitySettings.SetQualityLevel(settings.quality);
		quality.text = QualitySettings.names[settings.quality];

		saveSettings();
	}

	public void changeBrightness(float brightness) {
		settings.brightness = brightness;

		print("previous brightness " + Screen.brightness);

		Screen.brightness = brightness;

		print("change brightness " + brightness);

		saveSettings();
	}

	public void changeSoundVolume(float vol) {
		settings.soundVol = vol;
		saveSettings();

		// volumeChanged is raised after settings hold the new value, so listeners can read it from
		// there.
		volumeChanged.Invoke();
	}

	public void changeMusicVolume(float vol) {
		settings.musicVol = vol;
		saveSettings();

		volumeChanged.Invoke();
	}

	public void ApplySettings() {
		saveSettings();
	}

	public void CloseSettings() {
		menu.SetActive(true);
		settingsMenu.SetActive(false);
		EventSystem.current.SetSelectedGameObject(resume);
	}

	public void OpenControls() {
		menu.SetActive(false);
		controlsMenu.SetActive(true);

		ControlRebind[] controls = controlsMenu.transform.GetComponentsInChildren<ControlRebind>();
		foreach(ControlRebind c in controls) {
				c.Load();
		}
		// controls[2] must exist and have a child named "MnK", which receives the first selection.
		EventSystem.current.SetSelectedGameObject(controls[2].transform.Find("MnK").gameObject);
	}

	public void CloseControls() {
		menu.SetActive(true);
		controlsMenu.SetActive(false);
		EventSystem.current.SetSelectedGameObject(resume);
	}
	
	public void ShowDialogue(string text) {
		// Pause only frees the cursor and sets paused. Time keeps running, unlike with ShowMenu.
		Pause(true);
		dialogueMenu.SetActive(true);
		dialogueMenu.GetComponentInChildren<TextMeshProUGUI>().text = text;
	}

	public void ShowDialogueOptions(List<DialogueOption> options) {
		Pause(true);
		dialogueMenu.SetActive(true);
		
		dialogueOptions = options;

		Transform optionsTransform = dialogueMenu.transform.Find("Options");
		GameObject optionObj = null;
		//first hide everything
		for (int i = 0; i < 4; i++) {
		 	optionObj = optionsTransform.GetChild(i).gameObject;
			optionObj.SetActive(false);
		}

		for (int i = 0; i < options.Count; i++) {
			optionObj = optionsTransform.GetChild(i).gameObject;
			optionObj.SetActive(true);
			optionObj.GetComponentInChildren<TextMeshProUGUI>().text = options[i].text;
		}

		// The last option shown receives the selection.
		EventSystem.current.SetSelectedGameObject(optionObj);
	}

	public void PickDialogueOption(int optionIndex) {
		// The chosen option is removed, and its unlock is added once, with the unlocked flag
		// stopping repeats. The list is then redrawn before the dialogue is optionally closed.
		// Example: with options A and B, picking A, which unlocks C, leaves B and C.
		DialogueOption option = dialogueOptions[optionIndex];
		dialogueMenu.GetComponentInChildren<TextMeshProUGUI>().text = option.answer;
		
		dialogueOptions.Remove(option);
		if (option.unlocks != null && !option.unlocks.unlocked) {
			print(option.unlocks.text);
			option.unlocks.unlocked = true;
			dialogueOptions.Add(option.unlocks);
		}
		
		option.Choose();
		ShowDialogueOptions(dialogueOptions);
		
		if (option.closesDialogue) CloseDialogue();
	}

	public void CloseDialogue() {
		Pause(false);
		dialogueMenu.SetActive(false);
	}

	public void Exit() {
		// Running coroutines, such as terrain generation, are stopped before quitting.
		StopAllCoroutines();
		Application.Quit();
	}
}
