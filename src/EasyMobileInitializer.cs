/*
 * Unity component whose Awake hook is empty, so attaching it adds no behavior.
 */
using UnityEngine;

public class EasyMobileInitializer : MonoBehaviour
{
    void Awake()
    {
    }
}
