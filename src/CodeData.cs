/*
 * Serializable holder for an array of Code entries, stored in a field named code.
 */
using UnityEngine;

[System.Serializable]
public class CodeData
{
    public Code[] code;
}
