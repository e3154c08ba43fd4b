using UnityEngine;

public class SelectGamePlay : MonoBehaviour {
	
	/// <summary>
	/// Both handlers only write to the log; neither changes the scene.
	/// </summary>
	public void load_scene1()
	{
		Debug.Log ("load_scene1");
		
	}
	public void load_scene2()
	{
		Debug.Log ("load_scene2");
		
	}
	// Update is called once per frame
	void Update () {
	
	}
}
