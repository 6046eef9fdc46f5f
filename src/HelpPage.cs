/*
 * Holds the ordered page objects of one help topic.
 */
using UnityEngine;

public class HelpPage : MonoBehaviour
{
	public GameObject[] pages;
}
