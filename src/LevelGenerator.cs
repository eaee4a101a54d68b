/*
 * Builds a level from a semicolon-separated text table and turns its cells into obstacle prefabs
 * laid out in screen-width columns. Start reads the camera size, may swap in the low-poly prefabs,
 * and takes the level order from Firebase Remote Config or saved data. CreateLevel then loads the
 * table, writes a colour theme into the materials, sets the player's colour and shape, and builds
 * the rows. Row 0 is a header: data[0,0] holds the player's shape letter and reference colour, and
 * the first cell of row 1 picks the v1 or legacy cell parser. createObstacles sets the layout
 * fields that both row builders read, so the builders must run after it.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
public class LevelGenerator : MonoBehaviour {
	/// <summary>
	/// Indexed by getShapeIndex results (0 to 13 in the v1 parser). On devices that are not flagged
	/// high-end, each slot is overwritten by the lowPolyObstacles entry at the same index.
	/// </summary>
	public  GameObject[] obstacles;
	public  GameObject[] lowPolyObstacles;
	public 	PlayerController playerController;
	public 	GameObject finishLine;
	/// <summary>
	/// Exclusive upper bound on built rows. It is set to the row count on a normal build and left
	/// as it was when a continue is used.
	/// </summary>
	public	static int gameOverLine;

	public string levelNumber;
    /// <summary>
    /// Holds the row count of data (its first dimension).
    /// </summary>
    public int data_column_length;
    public int bestHeight;
	public float gap_width;

	/// <summary>
	/// Parsed table indexed as [row, column]; the builders read obstacles from rows 1 and up and
	/// from columns 1 and up.
	/// </summary>
	public string[,] data;
    public string[] levelOrder;
    public Material[] materials;
    public Material floorMaterial;
    public PhysicMaterial[] physMats;
	/// <summary>
	/// Tracks every instantiated obstacle so that destroyLevel can remove them before a rebuild.
	/// </summary>
	List<GameObject> allObstacles;


	List<Color> themeColors;
    float startPos_x;
    float step;
    float total_width;
    float screen_width;
    float startPos_y;
    float obs_width;
    float halfCamHeight;

    /// <summary>
    /// Number of visible columns; obs_width, gap_width, offset and the continue spawner are all
    /// derived from it.
    /// </summary>
    int regularCount = 7;
    /// <summary>
    /// Ends up as the full column count, and the row builders use it as an exclusive column bound.
    /// </summary>
    int data_line_length;
    int currentLevel;
    /// <summary>
    /// Data columns beyond the visible seven on each side; data column i maps to screen column i -
    /// offset.
    /// </summary>
    int offset;
    int playerColorIndex;
    string currentTheme;
    Color playerColor = Color.white;

    /// <summary>
    /// The camera values must be read before CreateLevel, because every position is derived from
    /// them. SortLevels must also run before CreateLevel, which indexes levelOrder.
    /// </summary>
    public void Start(){
        // determine the boundaries and the available space
		halfCamHeight = Camera.main.orthographicSize;
		// Orthographic view width is 2 × size × aspect; for example, size 5 at aspect 0.5 gives 5
		// world units.
		screen_width = Camera.main.orthographicSize * 2 * Camera.main.aspect;
        SwapLowPolyObstacles();
        // Sort the levels from the CSV file
        SortLevels();
        // generate the level
        CreateLevel();
        // check first launches
        GameManager.instance.FirstLaunchProcess();
	}

    /// <summary>
    /// Runs once before any build so that every builder uses the same prefab set.
    /// </summary>
    public void SwapLowPolyObstacles(){
        if(SaveLoadManager.getHighEndDevice() == 1){
            return;
        }
        for (int i = 0; i < obstacles.Length; i++){
            obstacles[i] = lowPolyObstacles[i];
        }
    }

	public void OnLevelButtonClick()
	{
		SaveLoadManager.increaseLevel();
	}

	/// <summary>
	/// Each version string has its dots removed and is rebuilt digit by digit, weighting each digit
	/// by ToPowerOf(10, digits to its right). With powers of ten, "1.2.3" becomes 123.
	/// </summary>
	void SortLevels(){
        // check for new build and override current active_levels with one on the web
		string fbVersion = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("app_version").StringValue.Replace(".", string.Empty);
		string fbModifierVersion = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("modify_version").StringValue.Replace(".", string.Empty);
		string appVersion = Application.version.Replace(".", string.Empty);
        int digit;
        int fbVersionInt = 0;
        int fbModifierVersionInt = 0;
        int appVersionInt = 0;

        for (int i = 0; i < fbVersion.Length; i++){
            digit = fbVersion.Substring(i, 1).ToInt("last version");

            fbVersionInt += digit * ExtensionMethods.ToPowerOf(10, fbVersion.Length - 1 - i);
        }
        for (int i = 0; i < fbModifierVersion.Length; i++){
            digit = fbModifierVersion.Substring(i, 1).ToInt("modify version");

            fbModifierVersionInt += digit * ExtensionMethods.ToPowerOf(10, fbModifierVersion.Length - 1 - i);
        }
        for (int i = 0; i < appVersion.Length; i++){
            digit = appVersion.Substring(i, 1).ToInt("actual version");

            appVersionInt += digit * ExtensionMethods.ToPowerOf(10, appVersion.Length - 1 - i);
        }
        // The remote active_levels list is saved when the remote app_version matches the app, or
        // when modify_version is not above it. If that read throws, the error is swallowed and the
        // saved order stays.
        if (fbVersionInt == appVersionInt ||
			fbModifierVersionInt <= appVersionInt){
            try{
				SaveLoadManager.setLevelOrder(Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("active_levels").StringValue);
            }catch{
            }
        }
        // In every case levelOrder comes from the saved comma-separated value.
        levelOrder = SaveLoadManager.getLevelOrder().TrimSplit(',');

    }

    /// <summary>
    /// The incoming no is always overwritten.
    /// </summary>
    void ParseColors(string no){
        string[] themes;
        try { 
            string theme_set = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("chosen_theme_set").StringValue;
		    themes = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("theme_set_" + theme_set).StringValue.TrimSplit(',');
        }catch{
            themes = "01,02,03,04,05".TrimSplit(',');
        }

        // A new theme is drawn only when the saved level differs from currentLevel, so rebuilding
        // the same level keeps its theme. currentLevel starts at 0.
        if (currentLevel != SaveLoadManager.getLevel()){
            currentLevel = SaveLoadManager.getLevel();
            no = themes[UnityEngine.Random.Range(0, themes.Length)];
            currentTheme = no;
        }else{
            no = currentTheme;
        }
		themeColors = new List<Color>();

        string rawTheme;
        try{
            rawTheme = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("theme_" + no).StringValue;
        }catch{
            rawTheme = "#FFFFFF,#FF3714,#2E294E,#11191B";
        }

        // Build mode forces theme_00 whatever was drawn.
        if (BuildManager.isBuildModeActive){
            rawTheme = Firebase.RemoteConfig.FirebaseRemoteConfig.GetValue("theme_00").StringValue;
        }
        string[] colors = rawTheme.TrimSplit(',');
		foreach (string item in colors) {
			themeColors.Add (item.ToColor ());
		}
        // Four colours is the minimum because indices 2 and 3 are read below.
        if (themeColors.Count < 4){
			themeColors.Clear();
			colors = "#FFFFFF,#FF3714,#2E294E,#11191B".TrimSplit(',');
			foreach (string item in colors)
			{
				themeColors.Add(item.ToColor());
			}
        }
		// Material i takes colour i, so the theme needs at least materials.Length colours.
		for (int i = 0; i < materials.Length; i++){
			materials[i].color = themeColors[i];
		}
        Camera.main.backgroundColor = themeColors[2];
        floorMaterial.SetColor("_Color2", themeColors[3]);
		// _Color1 takes the last colour, which is index 3 when the theme has exactly four.
		floorMaterial.SetColor("_Color1", themeColors[themeColors.Count-1]);
    }


	/// <summary>
	/// The saved level is 1-based and wraps around levelOrder: level 12 with five entries gives (12
	/// - 1) % 5 = 1, the second entry. ParseColors must run before setPlayerColor, which reads
	/// themeColors[0].
	/// </summary>
	public void CreateLevel(){
        int level = SaveLoadManager.getLevel();
        int orderNo = (level - 1) % levelOrder.Length;
		allObstacles = new List<GameObject>();
		allObstacles.Clear();
        levelNumber = levelOrder[orderNo];

        if (levelNumber == string.Empty){
			levelNumber = "700";
        }
        GameManager.instance.uiManager.setLevelTexts(level);


		data = getTextData(levelNumber);
        // Best height as a truncated percentage of the row count; for example, 15 of 40 rows gives
        // 37.
        GameManager.instance.uiManager.percentage = (int)(bestHeight * 100f / data.GetLength(0));

        ParseColors("01");
        setPlayerColor(data[0, 0]);


		createObstacles(data);

        GameManager.instance.uiManager.setSuccessRateText();
	}

    /// <summary>
    /// A missing asset leaves file null, so reading .text throws. The handler then picks a number
    /// from 700 to 738 (the int Range upper bound is exclusive), pads it to three digits, records
    /// it in levelNumber and retries.
    /// </summary>
    string GetLevelFromResources(string levelNo){
        string levelPath = "Levels/_" + levelNo;
        try{
            TextAsset file = Resources.Load(levelPath, typeof(TextAsset)) as TextAsset;
            return file.text;
        }catch (NullReferenceException ex){
            Debug.Log("Caught:   " + ex);
            int levelNo_ = UnityEngine.Random.Range(700, 739);
            string no = levelNo_.ToString("000");
            levelNumber = no;
            return GetLevelFromResources(no);
        }
    }
    /// <summary>
    /// The first row fixes the column count for the whole table. Every later row needs at least
    /// that many ';' fields; extra fields are dropped and empty ones are stored as string.Empty.
    /// </summary>
    string[,] getTextData(string level){
        string rawText = BuildManager.isBuildModeActive ? BuildManager.csvText : GetLevelFromResources(level);
        string[] lines = rawText.TrimSplit('\n');

        int lineNumber = lines.Length;
        int data_line_length = lines[0].TrimSplit(';').Length;
        string[,] data_str = new string[lineNumber, data_line_length];

        for (int i = 0; i < lineNumber; i++){

            string[] values = lines[i].TrimSplit(';');
            for (int a = 0; a < data_line_length; a++){
                if (!string.IsNullOrEmpty(values[a])){
                    data_str[i ,a] = values[a];
                    continue;
                }
                data_str[i ,a] = string.Empty;
            }
        }
        return data_str;
	}
	void createObstacles(string[,] data){
		data_line_length = data.GetLength(1)-1;
		data_column_length = data.GetLength (0);
		// step works out to screen_width / 7: seven obstacles share 7/8 of the width and seven
		// gaps share the rest. For example, width 7 gives obs_width 0.875, gap_width 0.125 and
		// step 1.
		this.total_width = screen_width / 8f * 7f;
		this.obs_width = this.total_width / this.regularCount;
		this.gap_width = (screen_width - this.total_width)/ this.regularCount;
		// data_line_length is still columns - 1 here, so 12 columns give (11 - 7) / 2 = 2 hidden
		// columns on each side.
		this.offset = (data_line_length - this.regularCount) / 2;
		this.step = this.gap_width + this.obs_width;
		this.startPos_x = this.step / 2f;
		// regularCount / 2 is integer 3, so startPos_x is -2.5 steps. With the builders' (i -
		// offset - 1.5) term, visible columns 1 to 7 land at -3 to +3 steps, centred on x = 0.
		this.startPos_x -= this.step * (this.regularCount / 2);
		this.startPos_y = this.halfCamHeight;
		// Row j sits at startPos_y - (j - 1) · step, so row 1 starts data_column_length steps
		// above the top of the view. On a continue it starts gameOverLine + 2 steps above instead.
		this.startPos_y += GameManager.isContinueUsed ? (gameOverLine + 2) * step : data_column_length * step;
		placeFinishLine (this.startPos_y);
		// The finish line is placed before this increment; the increment makes data_line_length
		// the exclusive column bound the builders use.
		data_line_length++;
        Debug.Log(gameOverLine + "     " + this.data_column_length + "     best " + this.bestHeight);

		if (!GameManager.isContinueUsed) {
			gameOverLine = data_column_length;
		}
		

		string chosenType = data[1, 0] ;
		// Row 0 is header only. On a continue, rows at or past the table's end are skipped.
		for (int i = 1; i < gameOverLine; i++) {
			if(GameManager.isContinueUsed && i >= data_column_length){
				continue;
			}
			if (chosenType == "v1") {
				CreateBetterObstaclesOnALine (i);
			} else {
				CreateObstaclesOnALine (i);
			}

			// Markers sit halfway between row i and row i + 1 at the quarter points of the row
			// count; 40 rows puts them after rows 10, 20 and 30.
			if (i == data_column_length / 4) {
                GameManager.instance.uiManager.set75LineHeight(startPos_y - ((i - 0.5f) * step), screen_width / 2f);
			} else if (i == 2 * data_column_length / 4) {
                GameManager.instance.uiManager.set50LineHeight(startPos_y - ((i - 0.5f ) * step), screen_width / 2f);
			} else if (i == 3 * data_column_length / 4) {
                GameManager.instance.uiManager.set25LineHeight(startPos_y - ((i - 0.5f ) * step), screen_width / 2f);
			}
		}
		// Counted from the bottom: 40 rows with bestHeight 5 gives row 34. The line is drawn only
		// when a best exists and that row was built.
		int bestRow = data_column_length - bestHeight - 1;
		if (bestHeight > 0 && bestRow < gameOverLine) {
			GameManager.instance.uiManager.setBestLineHeight (startPos_y - ((bestRow - 0.5f ) * step), playerColor,screen_width / 2f);
		}
		GameManager.isAnimatingNextLevel = false;
		if (!GameManager.isContinueUsed) {
			return;
		}
        Debug.Log("CREATING FOR CONTINUE");
		//START CONTINUE SPAWNER
		int spawnLevel = gameOverLine + 2; //2 hanger distance from last spawned line
		int spawnI = (regularCount + 1) / 2;
		int currentObstacle = 0;
		for (int i = -1; i < 2; i++) {
			// The 1.5-step shift is dropped when data_line_length is odd. Because startPos_y was
			// raised by gameOverLine + 2 steps, y reduces to halfCamHeight + step - 1.
			Vector3 startPoint = new Vector3 (
				                     x: startPos_x + ((data_line_length % 2 == 1 ? spawnI - i : (spawnI - i) - 1.5f) * step),
				                     y: startPos_y - ((spawnLevel - 1) * step) - 1);
			GameObject obstacle = Instantiate (obstacles[currentObstacle], startPoint, Quaternion.identity, transform);
			allObstacles.Add (obstacle);
			obstacle.name = "CONTINUE_" + (i + 2);
			obstacle.GetComponentInChildren<Obstacle> ().i = spawnI - i;
			obstacle.GetComponentInChildren<Obstacle> ().j = spawnLevel;
			obstacle.GetComponentInChildren<Obstacle> ().setType (Vector3.one, true, materials [playerColorIndex]);
		}
	}

	/// <summary>
	/// v1 cells have the form shape|colour|sx|sy|sz|angle|dx|dy|dz|range|pattern, optionally
	/// followed by @ and nine motion fields. Cells that are blank, have no shape, or have colour -1
	/// are skipped.
	/// </summary>
	public void CreateBetterObstaclesOnALine (int j) {
		for (int i = 1; i < data_line_length; i++) {
			if(string.IsNullOrEmpty(data[j, i].Trim())){   
				continue;
			}
			string[] allInfo = data [j, i].TrimSplit ('@');
			string[] shapeInfo = allInfo [0].TrimSplit ('|');
			if (shapeInfo[0] == string.Empty || shapeInfo[1] == "-1") {
                continue;
            }
			int chosenIndex = getShapeIndex (shapeInfo [0]);
			// Colour 0 means the cell's colour character matches the second character of
			// data[0,0], the same index setPlayerColor gives the player.
			int colorIndex = shapeInfo [1] == data [0, 0].Substring (1, 1) ? 0 : 1;

            Vector3 scale = Vector3.one;
			scale.x = shapeInfo [2].ToInt ("scale.x of L: " + i + " C: " + j + " in CSV: " + levelNumber);
			scale.y = shapeInfo [3].ToInt ("scale.y of L: " + i + " C: " + j + " in CSV: " + levelNumber);
			scale.z = shapeInfo [4].ToInt ("scale.z of L: " + i + " C: " + j + " in CSV: " + levelNumber);

			// Shape 1 is built only when all three scale strings are equal. Shape 0 with unequal
			// scales switches to prefab 13.
			if (chosenIndex == 1 && (shapeInfo [2] != shapeInfo [3] || shapeInfo [2] != shapeInfo [4] || shapeInfo [3] != shapeInfo [4])) {
                continue;
			}
			if (chosenIndex == 0) {
				if(Mathf.Abs(scale.x - scale.y) > Mathf.Epsilon || Mathf.Abs(scale.x - scale.z) > Mathf.Epsilon){
					chosenIndex = 13;
				}
			}
            int rotateToAngle = shapeInfo[5].ToInt("no additional info");

			Vector3 displacement = Vector3.zero;
            // Displacements are given in tenths of a step: 5 gives half a step.
            displacement.x = (shapeInfo[6].ToInt("displacement.x of L: " + i + " C: " + j + " in CSV: " + levelNumber)/10f) * step;
			displacement.y = (shapeInfo[7].ToInt("displacement.y of L: " + i + " C: " + j + " in CSV: " + levelNumber)/10f) * step;
			displacement.z = (shapeInfo[8].ToInt("displacement.z of L: " + i + " C: " + j + " in CSV: " + levelNumber)/10f) * step;

			int explosionRange = shapeInfo [9].ToInt ("explosionRange of L: " + i + " C: " + j + " in CSV: " + levelNumber);
			if (explosionRange < 2) {
				// A range below 2 places one obstacle at the column centre; with offset 2, i = 3
				// lands at -3 steps.
				Vector3 startPoint = new Vector3 (
					                     x: startPos_x + ((i - offset - 1.5f) * step),
					                     y: startPos_y - ((j - 1) * step),
					                     z: 3.5f);

				GameObject obstacle = Instantiate (obstacles[chosenIndex], startPoint, transform.rotation, transform);
				allObstacles.Add (obstacle);
				Obstacle obstacleComponent = obstacle.GetComponentInChildren<Obstacle> ();
				obstacleComponent.i = i;
				obstacleComponent.j = j;
				bool type = colorIndex == playerController.colorType;
                obstacleComponent.setColor (type, materials [colorIndex]);
                obstacleComponent.setRotation (rotateToAngle);
                obstacleComponent.setScale (scale);
                obstacleComponent.setDisplacement (displacement);
                if (allInfo.Length > 1) {
					string[] statusInfo = allInfo [1].TrimSplit ('|');
					float delay = statusInfo [0].ToFloat ("entryTime of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int directionXY = statusInfo [1].ToInt ("directionXY of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int directionZ = statusInfo [2].ToInt ("directionZ of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int speed = statusInfo [3].ToInt ("speed of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int friction = statusInfo [4].ToInt ("friction of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int boomerang = statusInfo [5].ToInt ("boomerang of L: " + i + " C: " + j + " in CSV: " + levelNumber);

					Vector3 angularVelocity = Vector3.zero;
					angularVelocity.x = statusInfo [6].ToInt ("angularVelocity.x of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					angularVelocity.y = statusInfo [7].ToInt ("angularVelocity.y of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					angularVelocity.z = statusInfo [8].ToInt ("angularVelocity.z of L: " + i + " C: " + j + " in CSV: " + levelNumber);

					obstacleComponent.setAsMovingObject (offset);
					obstacleComponent.setDelay (delay);
					obstacleComponent.setSpeedVector (speed, directionXY, directionZ);
					obstacleComponent.setAngularVelocity (angularVelocity);
					obstacleComponent.setBoomerangOrFriction (boomerang, friction);
				}
                continue;
            }
			// Otherwise the cell becomes a range × range grid. The pattern holds one character per
			// sub-cell: '4' leaves it empty, and any other character is a colour compared with the
			// header.
			string mirrorInfo = shapeInfo [10];
			scale.x /= explosionRange;
			scale.y /= explosionRange;
			scale.z /= explosionRange;
			// Sub-cell t sits at column t % range and row t / range, step / range apart around the
			// centre. With range 2, t = 3 lands a quarter step right and a quarter step down.
			float center = (explosionRange - 1) / 2f;
			for (int t = 0; t < mirrorInfo.Length; t++) {
				string possibleColor = shapeInfo [10].Substring (t, 1);
				if (possibleColor == "4") {

					continue;
				}
				colorIndex = possibleColor == data [0, 0].Substring (1, 1) ? 0 : 1;
				Vector3 startPoint = new Vector3 (
					                     x: startPos_x + ((i - offset - 1.5f) * step) + (((t % explosionRange) - center) * (step / (explosionRange))),
					                     y: startPos_y - ((j - 1) * step) - (((t / explosionRange) - center) * (step / (explosionRange))),
					                     z: 3.5f);
				GameObject obstacle = Instantiate (obstacles[chosenIndex], startPoint, transform.rotation, transform);
				allObstacles.Add (obstacle);
				Obstacle obstacleComponent = obstacle.GetComponentInChildren<Obstacle> ();
				obstacleComponent.i = i;
				obstacleComponent.j = j;
				bool type = colorIndex == playerController.colorType;
				obstacleComponent.setColor (type, materials [colorIndex]);
				obstacleComponent.setRotation (rotateToAngle);
				obstacleComponent.setScale (scale);
                obstacleComponent.setDisplacement(displacement);
                // Every sub-cell gets the same motion settings from the cell's @ part.
                if (allInfo.Length > 1) {
					string[] statusInfo = allInfo [1].TrimSplit ('|');
					float delay = statusInfo [0].ToFloat ("entryTime of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int directionXY = statusInfo [1].ToInt ("directionXY of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int directionZ = statusInfo [2].ToInt ("directionZ of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int speed = statusInfo [3].ToInt ("speed of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int friction = statusInfo [4].ToInt ("friction of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					int boomerang = statusInfo [5].ToInt ("boomerang of L: " + i + " C: " + j + " in CSV: " + levelNumber);

					Vector3 angularVelocity = Vector3.zero;
					angularVelocity.x = statusInfo [6].ToInt ("angularVelocity.x of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					angularVelocity.y = statusInfo [7].ToInt ("angularVelocity.y of L: " + i + " C: " + j + " in CSV: " + levelNumber);
					angularVelocity.z = statusInfo [8].ToInt ("angularVelocity.z of L: " + i + " C: " + j + " in CSV: " + levelNumber);

					obstacleComponent.setAsMovingObject (offset);
					obstacleComponent.setDelay (delay);
					obstacleComponent.setSpeedVector (speed, directionXY, directionZ);
					obstacleComponent.setAngularVelocity (angularVelocity);
					obstacleComponent.setBoomerangOrFriction (boomerang, friction);
				}
			}
		}
	}

	/// <summary>
	/// Legacy cells start with a shape letter and a colour character, then |scale|angle, then
	/// optional @-separated integers. The scale is either AxBxC (blank keeps 1) or the grid form
	/// N+digits+…xZ.
	/// </summary>
	public void CreateObstaclesOnALine (int j) {
		for (int i = 1; i < data_line_length; i++) {
			if(string.IsNullOrEmpty(data[j, i].Trim())){   
				continue;
			}
			string[] allInfo = data [j, i].TrimSplit ('@');
			string[] shapeInfo = allInfo [0].TrimSplit ('|');
			// These two characters are read directly, so every non-blank cell needs at least two.
			char dirty_shape = shapeInfo [0] [0];
			char dirty_color = shapeInfo [0] [1];
			int chosenIndex = getShapeIndex (dirty_shape);
			int colorIndex = dirty_color == data [0, 0] [1] ? 0 : 1;
			Vector3 scale = Vector3.one;
			string[] scaleInfo = shapeInfo [1].TrimSplit ('x');
            if(!scaleInfo[0].Contains("+")){
                if(!string.IsNullOrEmpty(scaleInfo[0])){
                    scale.x = scaleInfo[0].ToInt("no additional info");
                    scale.y = scaleInfo[1].ToInt("no additional info");
                    scale.z = scaleInfo[2].ToInt("no additional info");
                }
                Vector3 startPoint_ = new Vector3(
                    x: startPos_x + ((i - offset - 1.5f) * step),
                    y: startPos_y - ((j - 1) * step),
                    z: 3.5f);

                float rotateToAngle = 0;
                if (!string.IsNullOrEmpty(shapeInfo[2])){
                    rotateToAngle = shapeInfo[2].ToInt("no additional info");
                }
                GameObject obstacle_ = Instantiate(obstacles[chosenIndex], startPoint_, transform.rotation, transform);
                obstacle_.transform.Rotate(0, 0, rotateToAngle);
                allObstacles.Add(obstacle_);

                obstacle_.GetComponentInChildren<Obstacle>().i = i;
                obstacle_.GetComponentInChildren<Obstacle>().j = j;
                bool type = colorIndex == playerController.colorType;
                obstacle_.GetComponentInChildren<Obstacle>().setType(scale, type, materials[colorIndex]);
                if (data[j, i].Contains("@")){
                    // Up to six motion integers fit; any that are missing stay 0.
                    int[] movingInfo = new int[6];
                    for (int y = 1; y < allInfo.Length; y++) {
                        movingInfo[y - 1] = allInfo[y].ToInt("no additional info");
                    }
                    obstacle_.GetComponentInChildren<Obstacle>().SetMotionElements(movingInfo[0], movingInfo[1], movingInfo[2], movingInfo[3], movingInfo[4], movingInfo[5]);
                }
                // Only visible columns (i - offset from 1 to 7) get the Obstacle layer on their
                // first child.
                if ((i - offset > 0) && (i - offset < 8)){
                    obstacle_.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Obstacle");
                }
            }else{
                // In the grid form, N is the grid size and each following group lists single-digit
                // cells drawn in material n - 1. For example, "2+03+12x1" puts cells 0 and 3 in
                // material 0 and cells 1 and 2 in material 1, each scaled by 1/2.
                string[] number_cnt = scaleInfo[0].TrimSplit('+');
                int number_count = number_cnt[0].ToInt("no additional info");
                scale.x = scale.x / (number_count);
                scale.y = scale.y / (number_count);
                scale.z = scaleInfo[1].ToFloat("no additional info") / number_count;

                float center = (number_count - 1) / 2f;
                for (int n = 1; n < number_cnt.Length; n++){
                    for (int m = 0; m < number_cnt[n].Length; m++){
                        // Cell d sits at column d % N and row d / N; unlike the v1 split, rows go
                        // upward here.
                        Vector3 startPoint_ = new Vector3(
                            x: startPos_x + ((i - offset - 1.5f) * step) + ((number_cnt[n].Substring(m, 1).ToInt("no additional info") % number_count) - center) * step / (number_count),
                            y: startPos_y - ((j - 1) * step) + ((number_cnt[n].Substring(m, 1).ToInt("no additional info")/number_count) - center) * step / (number_count),
                            z: 3.5f)
                        ;
                        float rotateToAngle = 0;
                        if (!string.IsNullOrEmpty(shapeInfo[2])){
                            rotateToAngle = shapeInfo[2].ToInt("no additional info");
                        }
                        GameObject obstacle_ = Instantiate(obstacles[chosenIndex], startPoint_, transform.rotation, transform);
                        obstacle_.transform.Rotate(0, 0, rotateToAngle);
                        allObstacles.Add(obstacle_);

                        obstacle_.GetComponentInChildren<Obstacle>().i = i;
                        obstacle_.GetComponentInChildren<Obstacle>().j = j;
                        bool type = (n - 1) == playerController.colorType;
                        obstacle_.GetComponentInChildren<Obstacle>().setType(scale, type, materials[n - 1]);
                        if (data[j, i].Contains("@")){
                            int[] movingInfo = new int[6];
                            for (int y = 1; y < allInfo.Length; y++){
                                movingInfo[y - 1] = allInfo[y].ToInt("no additional info");
                            }
                            obstacle_.GetComponentInChildren<Obstacle>().SetMotionElements(movingInfo[0], movingInfo[1], movingInfo[2], movingInfo[3], movingInfo[4], movingInfo[5]);
                        }
                        if ((i - offset > 0) && (i - offset < 8)){
                            obstacle_.transform.GetChild(0).gameObject.layer = LayerMask.NameToLayer("Obstacle");
                        }
                    }
                }

            }
    
			

		}
	}
	public void PreserveZ(Transform transform){
		transform.localPosition = new Vector3 (transform.localPosition.x, transform.localPosition.y, 0);
	}

	/// <summary>
	/// The line goes at x = 0, four units above value, with its local z zeroed; max_Y is set three
	/// units above value.
	/// </summary>
	void placeFinishLine(float value){
        finishLine.transform.position = ((Vector2.up * value) + (Vector2.up * 4));
		PreserveZ (finishLine.transform);
        UIManager.max_Y = value + 3;
	}
    /// <summary>
    /// The player always takes colour index 0; only the shape comes from the header, through the
    /// legacy letter table.
    /// </summary>
    void setPlayerColor(string s){
        playerColorIndex = 0;
        playerColor = themeColors[playerColorIndex];
        int chosenIndex = getShapeIndex(s[0]);
        playerController.setColorAndShape(playerColor, playerColorIndex, chosenIndex);
    }
	/// <summary>
	/// Obstacles that are already destroyed are skipped. CreateLevel then replaces allObstacles.
	/// </summary>
	public void destroyLevel(){
		foreach (GameObject item in allObstacles) {
			if (item != null && item.gameObject != null) {
				Destroy (item.gameObject);
			}
		}
		CreateLevel ();
	}
    /// <summary>
    /// Legacy letters, in either case, map to prefabs 0 to 10; unknown letters fall back to 0.
    /// </summary>
    int getShapeIndex(char s){
        switch (s){
            case 'K':
            case 'k':
                return 0;
            case 'C':
            case 'c':
                return 1;
            case 'D':
            case 'd':
                return 2;
            case 'U':
            case 'u':
                return 3;
            case 'S':
            case 's':
                return 4;
            case 'H':
            case 'h':
                return 5;
            case 'X':
            case 'x':
                return 6;
            case 'A':
            case 'a':
                return 7;
            case 'W':
            case 'w':
                return 8;
            case 'Z':
            case 'z':
                return 9;
            case 'Q':
            case 'q':
                return 10;
            default:
                return 0;
        }
    }
    /// <summary>
    /// Adds G, P and B as 11 to 13; any other string, including longer ones, gives 0.
    /// </summary>
    int getShapeIndex(string s){
        switch (s){
            case "K":
            case "k":
                return 0;
            case "C":
            case "c":
                return 1;
            case "D":
            case "d":
                return 2;
            case "U":
            case "u":
                return 3;
            case "S":
            case "s":
                return 4;
            case "H":
            case "h":
                return 5;
            case "X":
            case "x":
                return 6;
            case "A":
            case "a":
                return 7;
            case "W":
            case "w":
                return 8;
            case "Z":
            case "z":
                return 9;
            case "Q":
            case "q":
                return 10;
            case "G":
            case "g":
                return 11;
            case "P":
            case "p":
                return 12;
            case "B":
            case "b":
                return 13;
            default:
                return 0;
        }
    }
}
