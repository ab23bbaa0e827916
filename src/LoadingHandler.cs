/*
 * Initializes services when the loading screen starts, then shows a randomly chosen hint's text
 * and, if present, its image.
 */
using System;
using UnityEngine;

public class LoadingHandler : MonoBehaviour 
{
	private UILabel _hintLabel;
	private UITexture _hintImage;
	
	// Use this for initialization
	void Start () 
	{
		ServiceInitializer.Initialize ();

		_hintLabel = GameObject.Find ("HintLabel").GetComponent<UILabel> ();
		_hintImage = GameObject.Find ("HintImage").GetComponent<UITexture> ();

		System.Random rnd = new System.Random ();
		// With N hints, Next(N) yields an index from 0 to N-1.
		int index = rnd.Next (InfoResolver.ThugInfo.Hints.Length);
	
		_hintLabel.text = InfoResolver.ThugInfo.Hints [index].Text;

		if (InfoResolver.ThugInfo.Hints [index].image != null) 
		{

						// The image is only ever enabled here, never disabled.
						_hintImage.enabled = true;
						_hintImage.mainTexture = InfoResolver.ThugInfo.Hints [index].image.texture;
				}
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
