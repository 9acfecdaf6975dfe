/*
 * An empty ItemSprite subclass that adds no members or behaviour of its own.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ArmorSprite : ItemSprite {

}
