/*
 * Serializable enum that groups error dialogs by source, with explicit values.
 */
using System;

[Serializable]
public enum ErrorDialogCategory
{
    GENERAL = 0,
    LOGIN = 1,
    AUTHORIZATION = 2,
    SERVER = 3,
    BRIDGETEAM = 4,
    STORE = 5,
}
