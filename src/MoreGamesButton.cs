/*
 * Opens a fixed store or publisher page picked by the Platform value set on this component. Each
 * of the five enum values maps to one link passed to Application.OpenURL, and the method is meant
 * to be called from a button.
 */
using UnityEngine;

public class MoreGamesButton : MonoBehaviour {

	public enum Platforms {GooglePlay, Amazon, iTunes, WebPlayer, WindowsPhone};

	public Platforms Platform;

	public void OpenStore(){
		switch (Platform) {
		case Platforms.Amazon:
			Application.OpenURL("amzn://apps/android?s=Example%20Publisher");
			break;
		case Platforms.GooglePlay:
			Application.OpenURL("https://play.google.com/store/apps/developer?id=Example+Publisher");
			break;
		case Platforms.iTunes:
			Application.OpenURL("https://itunes.apple.com/us/artist/example-publisher/id000000000");
			break;
		case Platforms.WebPlayer:
			Application.OpenURL("http://games.example/tag/unity");
			break;
		case Platforms.WindowsPhone:
			Application.OpenURL("http://www.windowsphone.com/en-GB/store/publishers?publisherId=Example%20Publisher");
			break;
		}


	}
}
