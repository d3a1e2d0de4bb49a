/*
 * Mission subtype with no members of its own.
 */
using UnityEngine;

public class RepeatableMission : Mission
{
}
