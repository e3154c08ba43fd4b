/*
 * Loads the scene at build index 0 when the back button is clicked.
 */
using UnityEngine;

public class UI : MonoBehaviour 
{
	public UI(){
	}
	
	private void Start () {
	}

	public void onBackButtonClicked(){
		Application.LoadLevel(0);
	}

	void Update () {
	}
}
