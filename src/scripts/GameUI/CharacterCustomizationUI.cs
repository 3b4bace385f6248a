/*
 * Holds three inspector-assigned references, a scroll view, a button and a container transform,
 * and adds no code to its GNUIModal base.
 */
using UnityEngine;
using UnityEngine.UI;

public class CharacterCustomizationUI : GNUIModal
{
	[SerializeField]
	private ScrollRect scroll;
	[SerializeField]
	private Button BaseButton;
	[SerializeField]
	private Transform CharacterContainer;
}
