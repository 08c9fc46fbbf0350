/*
 * An empty serializable MonoBehaviour component with no fields or methods.
 */
using System;


using UnityEngine;

[Serializable()]
public class RewardsDialog : MonoBehaviour
{
}
