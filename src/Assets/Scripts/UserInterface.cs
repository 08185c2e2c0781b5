/*
 * Draws the immediate-mode GUI overlay and handles hotkeys: H hides everything and C saves a
 * timestamped screenshot. A collapsible main panel edits FlockSimulator settings and Visualiser
 * toggles. On every OnGUI pass it reads each value and writes the control's result straight back.
 * Update also keeps a rolling frame-rate average, which the optional statistics panel shows.
 */
using UnityEngine;
using System.Collections.Generic;

public class UserInterface : MonoBehaviour {
	
	public GUISkin skin;

	bool hideEverything;

	bool isVisible;
	
	/// <summary>
	/// Visualiser reads this to decide whether to outline active cells.
	/// </summary>
	public bool showCells = false;
	bool showStats = false;
		
	FlockSimulator flockSimulator;

	GameObject plants;

	Visualiser visualiser;
	
	/// <summary>
	/// Sub-panel rects are relative to mainPanel, because they are drawn inside its group:
	/// generalPanel at (5, 35) lands at screen (10, 40). mainPanel's height is taken from the
	/// screen size when the component is created.
	/// </summary>
	Rect   mainPanel = new Rect(5, 5, 200, Screen.height-10),
	   generalPanel = new Rect(5, 35, 190, 100),
	  graphicsPanel = new Rect(5, 140, 190, 250),
	  flockingPanel = new Rect(5, 140, 190, 250),
		   fluidPanel = new Rect(5, 395, 190, 50),
	    gizmosPanel = new Rect(5, 450, 190, 100),
			statsPanel = new Rect(Screen.width - 195, 5, 190, 200);

	Rect helperText = new Rect(40, 10, 200, 40);
	/// <summary>
	/// Counts down by elapsed seconds and serves as the hint text's alpha. It reaches 1 after about
	/// nine seconds and 0 one second later.
	/// </summary>
	float helperTextAlpha = 10f;
	
	void Start() {
		visualiser = GameObject.Find("Main Camera").GetComponent<Visualiser>();
		flockSimulator = GameObject.Find("Simulation").GetComponent<FlockSimulator>();
	}
			                    
	void DrawFlockingPanel() {
		GUI.Box(flockingPanel, "Flocking");
		GUI.BeginGroup(flockingPanel);
		
		// The second GUIContent argument is the label's tooltip text.
		GUI.Label(new Rect(5, 25, 180, 20), new GUIContent("Alignment:\t\t" + flockSimulator.alignmentCoefficient.ToString("0.00"),
						"Alignment parameter defines how well the boids"));
		
		// A slider returns the current value unless it is dragged, so assigning its result back on
		// every pass is how edits reach FlockSimulator.
		flockSimulator.alignmentCoefficient = GUI.HorizontalSlider(new Rect(5, 45, 180, 20), flockSimulator.alignmentCoefficient, 0f, 5f);
		
		GUI.Label(new Rect(5, 65, 180, 20), "Cohesion:\t\t" + flockSimulator.cohesionCoefficient.ToString("0.00"));
		
		flockSimulator.cohesionCoefficient = GUI.HorizontalSlider(new Rect(5, 85, 180, 20), flockSimulator.cohesionCoefficient, 0f, 5f);
		
		GUI.Label(new Rect(5, 105, 180, 20), "Seperation:\t\t" + flockSimulator.seperationCoefficient.ToString("0.00"));
		
		flockSimulator.seperationCoefficient = GUI.HorizontalSlider(new Rect(5, 125, 180, 20), flockSimulator.seperationCoefficient, 0f, 5f);
		
		GUI.Label(new Rect(5, 145, 180, 20), "Neighbor Distance:\t\t" + flockSimulator.neighborDistance.ToString("0.0"));
		
		flockSimulator.neighborDistance = GUI.HorizontalSlider(new Rect(5, 165, 180, 20), flockSimulator.neighborDistance, 0f, 100);
		
		GUI.Label(new Rect(5, 185, 180, 20), "Desired Seperation:\t\t" + flockSimulator.desiredSeparation.ToString("0.0"));
		
		flockSimulator.desiredSeparation = GUI.HorizontalSlider(new Rect(5, 205, 180, 20), flockSimulator.desiredSeparation, 0f, 100);
		
		GUI.EndGroup();
	}
	
	void DrawGraphicsPanel() {
		GUI.Box(graphicsPanel, "Graphics");
		GUI.BeginGroup(graphicsPanel);
		
		visualiser.Shadows = GUI.Toggle(new Rect(5, 25, 180, 20), visualiser.Shadows, "Shadows");
		visualiser.Caustics = GUI.Toggle(new Rect(5, 45, 180, 20), visualiser.Caustics, "Caustics");
		visualiser.Vegetation = GUI.Toggle(new Rect(5, 65, 180, 20), visualiser.Vegetation, "Vegetation");
		
		GUI.EndGroup();
	}

	float fps;
	List<float> fpsList = new List<float>();

	void Update() {		
		if(Input.GetKeyDown(KeyCode.H)) {
			hideEverything = !hideEverything;
		}

		if(Input.GetKeyDown(KeyCode.C)) {
			Application.CaptureScreenshot(System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss") + ".png");
		}

		// Keeps the statistics panel 195 pixels from the right edge when the window is resized.
		statsPanel.x = Screen.width - 195;
		
		helperTextAlpha -= Time.deltaTime;
		
		fps = 0;
		
		// fps becomes the mean of the last 60 instantaneous rates. Steady 0.02 s frames give 50.
		fpsList.Add(1 / Time.deltaTime);
		
		if(fpsList.Count > 60) fpsList.RemoveAt(0);
		
		for(int i = 0; i < fpsList.Count; i ++) {
			fps += fpsList[i] / fpsList.Count;
		}
	}

	void OnGUI() {
		// The skin is reassigned on every pass, and later lines change its styles in place, so
		// order matters: each style change applies to the controls drawn after it.
		GUI.skin = skin;

		if(hideEverything) return;
		
		if(isVisible) {
			GUI.skin.box.fontSize = 20;
			GUI.skin.box.fontStyle = FontStyle.Bold;
			GUI.skin.label.fontSize = 12;
			GUI.skin.toggle.fontSize = 12;
			GUI.skin.box.alignment = TextAnchor.UpperRight;
			
			GUI.Box(mainPanel, "Interactive Floids");
			
			// Shrinks and left-aligns boxes again, so sub-panel titles look different from the
			// main title.
			GUI.skin.box.fontSize = 14;
			GUI.skin.box.alignment = TextAnchor.UpperLeft;
			
			if(GUI.Button(new Rect(10, 10, 20, 20), "-")) {
				//hide main panel
				isVisible = false;
			}
			
			GUI.BeginGroup(mainPanel);
			
			GUI.Box(generalPanel, "General");
			
			GUI.BeginGroup(generalPanel);

			flockSimulator.useMultiThreading = GUI.Toggle(new Rect(5, 25, 180, 20), flockSimulator.useMultiThreading, "Multi Threading (" + flockSimulator.threadCount + " cores)");
			
			GUI.Label(new Rect(5, 55, 180, 20), "Flock Size:\t\t" + flockSimulator.boidCount);
			
			// The slider value is truncated to an int. With Left Control held, a changed value
			// snaps down to a multiple of 100, so 1234 becomes 1200.
			int boidCount = (int)GUI.HorizontalSlider(new Rect(5, 75, 180, 20), flockSimulator.boidCount, 0.0f, 5000f);
			
			if(Input.GetKey(KeyCode.LeftControl) && boidCount != flockSimulator.boidCount) {
				flockSimulator.boidCount = (boidCount / 100) * 100;
			} else {
				flockSimulator.boidCount = boidCount;
			}
			
			GUI.EndGroup();

			DrawGraphicsPanel();
			
			GUI.skin.box.wordWrap = true;
			
			GUI.Box(fluidPanel, "Fluid");
			GUI.Box(gizmosPanel, "Gizmos");
			
			GUI.BeginGroup(gizmosPanel);
			
			showStats = GUI.Toggle(new Rect(5, 25, 180, 20), showStats, "Show Statistics");
			
			showCells = GUI.Toggle(new Rect(5, 45, 180, 20), showCells, "Show Active Cells");
			
			GUI.EndGroup();
			
			GUI.EndGroup();
			
			// Restores the flocking defaults and hides the cells and statistics.
			if(GUI.Button (new Rect(75, Screen.height - 30, 60, 20), "Defaults")) {
				flockSimulator.boidCount = 500;
				flockSimulator.useMultiThreading = true;
				flockSimulator.alignmentCoefficient = 1f;
				flockSimulator.cohesionCoefficient = 1f;
				flockSimulator.seperationCoefficient = 1.5f;
				flockSimulator.neighborDistance = 25;
				flockSimulator.desiredSeparation = 20;
				showCells = false;
				showStats = false;
			}
			
			if(GUI.Button (new Rect(140, Screen.height - 30, 60, 20), "Restart")) {
				flockSimulator.Restart();
			}
		} else {
			// The alpha comes from the countdown. GUI.color and the bold label style are restored
			// afterwards, so buttons drawn later are unaffected.
			Color textColor = new Color(1, 1, 1, helperTextAlpha);
			GUI.color = textColor;
			GUI.skin.label.fontStyle = FontStyle.Bold;
			GUI.Label(helperText, "Click '+' icon for settings");
			GUI.color = Color.white;
			GUI.skin.label.fontStyle = FontStyle.Normal;
			
			if(GUI.Button (new Rect(10,10,20,20), "+")) {
				isVisible = true;
			}
		}
		// Drawn whether or not the main panel is open.
		if(GUI.Button (new Rect(10, Screen.height - 30, 60, 20), "Quit")) {
			Application.Quit();	
		}
		
		if(showStats) {
			GUI.Box(statsPanel, "Statistics");

			GUI.BeginGroup(statsPanel);
			
			GUI.Label(new Rect(5, 25, 190, 20), "FPS: " + fps.ToString("0"));
			
			GUI.Label(new Rect(5, 45, 190, 20), "Active Cell Count: " + flockSimulator.activeCellCount);
			
			GUI.Label(new Rect(5, 65, 190, 20), "Max Cell Density: " + flockSimulator.maxCellDensity + " (" + flockSimulator.maxSoFar + " so far)");
			
			GUI.EndGroup();
		}
	}
}
