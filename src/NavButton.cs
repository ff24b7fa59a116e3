/*
 * Loads levelName when clicked and stops music first; buttons named RestartBtn or ExitBtn also
 * reset game attributes.
 */
using UnityEngine;

public class NavButton : MonoBehaviour
{
	public string levelName;
    void Start() {

    }

	void OnMouseUpAsButton()
	{


		switch (name) {
		case "RestartBtn":
			GameAttribute.gameAttribute.Reset();
			break;
		case "ExitBtn":
			GameAttribute.gameAttribute.Reset();
			break;
		}
		SoundManager.StopMusic(3);
		Application.LoadLevel (levelName);
		
	}
	void Update()
	{
  	}
}
