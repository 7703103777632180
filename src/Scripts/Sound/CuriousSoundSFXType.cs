/*
 * Wraps a CuriousSound so a SetID extension can set its SFX ID.
 */
using UnityEngine;

public class CuriousSoundSFXType
{
    public CuriousSound curiousSound;

    public CuriousSoundSFXType(CuriousSound _curiousSound)
    {
        curiousSound = _curiousSound;
    }
}
