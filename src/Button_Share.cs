/*
 * Builds a message that includes the saved highest level, or 1 if none is saved. It then opens the
 * native share sheet with that message and a store link on a new line.
 */
using UnityEngine;

public class Button_Share : MonoBehaviour
{
	public string	urlAndroid;
	public string	urlIOS;
	// Use this for initialization
	void Start ()
	{

	}
	
	// Update is called once per frame
	void Update ()
	{

	}

	public void Share ()
	{
		string shareText = "I just reached level " + PlayerPrefs.GetInt ("HighestLevel", 1) + "! Can you beat it?";
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			new NativeShare ().SetText (shareText + System.Environment.NewLine + urlIOS).Share ();
		}
		else if (Application.platform == RuntimePlatform.Android)
		{
			new NativeShare ().SetText (shareText + System.Environment.NewLine + urlAndroid).Share ();
		}
		else
		{
			// Any platform other than iOS and Android, such as the editor, uses the Android link.
			new NativeShare ().SetText (shareText + System.Environment.NewLine + urlAndroid).Share ();
		}
	}

}
