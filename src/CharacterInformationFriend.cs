/*
 * Gives friend heroes a CharacterInformation type of their own, adding no members.
 */
using UnityEngine;

public class CharacterInformationFriend : CharacterInformation
{

}
