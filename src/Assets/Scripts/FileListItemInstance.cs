/*
 * Attaches a public folder string to its GameObject so that other scripts can read it.
 */
using UnityEngine;

public class FileListItemInstance : MonoBehaviour
{
    public string folder;
}
