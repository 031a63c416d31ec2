// Stand-in for Bloom (Unity Pro standard assets image effect): switched on and off through enabled, renders nothing.
using UnityEngine;

public class Bloom : MonoBehaviour
{
}
