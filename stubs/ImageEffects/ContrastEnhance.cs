// Stand-in for ContrastEnhance (Unity Pro standard assets image effect): switched on and off through enabled, renders nothing.
using UnityEngine;

public class ContrastEnhance : MonoBehaviour
{
}
