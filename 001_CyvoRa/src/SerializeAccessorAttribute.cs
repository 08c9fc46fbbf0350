/*
 * Empty Unity PropertyAttribute that carries no data; it serves as a marker.
 */
using UnityEngine;

public class SerializeAccessorAttribute : PropertyAttribute
{
	public SerializeAccessorAttribute(){}
}
