/*
 * Plays its configured Sound whenever the Button on the same GameObject raises ButtonDown.
 */
using UnityEngine;

public class ButtonSound : ObjectSound
{
	private Button button;

	protected void Awake()
	{
		button = GetComponent<Button>();

		if (button != null)
		{
			button.ButtonDown += HandleButtonDown; 
		}
	}

	void HandleButtonDown(Button button)
	{
		Play();
	}
}
