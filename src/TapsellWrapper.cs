/*
 * Passes string notifications received by this component on to the DeveloperInterface instance.
 */
using System;
using UnityEngine;

public class TapsellWrapper : MonoBehaviour {
    Action<String, String> action;

    public void notifyCtaAvailability(String str)
    {
        DeveloperInterface.getInstance().notifyCtaAvailability(str);
    }

    public void notifyVideo(String str)
    {
        DeveloperInterface.getInstance().notifyVideo(str);
    }


    private Boolean setBoolState(char chr)
    {
        // Only a lowercase 't' gives true; 'T' or any other character gives false.
        return chr == 't';

    }


}
