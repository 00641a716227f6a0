/*
 * Holds two assignable objects, a hover display and selected display.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlockEditorPaletteSelector : MonoBehaviour
{

    public GameObject hoverDisplay;
    public GameObject selectedDisplay;


}
