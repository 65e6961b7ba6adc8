/*
 * Flips the active state of whichever GameObject is passed to Toggle.
 */
using UnityEngine;

public class ToggleImage : MonoBehaviour
{
	public void Toggle(GameObject i)
	{
		if (i.activeSelf)
		{
			i.SetActive(false);
		}
		else
		{
			i.SetActive(true);
		}
	}
}
