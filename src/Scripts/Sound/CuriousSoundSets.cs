// The sets of the SFX and VO bundles, named after their folders ("__" for "/"); each bundle's manifest lists the same folders.
public enum CuriousSoundSFX { All, LevelSelect, Connect, Draw, Coding }

public enum CuriousSoundVO { All, Tutorials__LevelSelect, Tutorials__Connect, Tutorials__Draw, Tutorials__Coding }
