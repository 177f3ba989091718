/*
 * Declares AvatarController as a subclass of CharacterFactory that adds no members of its own.
 */
using UnityEngine;

public class AvatarController : CharacterFactory
{
}
