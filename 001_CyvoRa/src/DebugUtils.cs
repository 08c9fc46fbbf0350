/*
 * Another name for DebugInternal, exposing the same static logging helpers.
 */
using UnityEngine;

public class DebugUtils : DebugInternal
{}
