/*
 * Empty MonoBehaviour; its Start and Update hooks do nothing.
 */
using UnityEngine;

public class PopUpWindow : MonoBehaviour
{
    void Start ()
    {

    }

    void Update ()
    {

    }
}
