/*
 * ScriptableObject asset holding one volume factor per music track. Each factor defaults to 1, and
 * its inspector slider is limited to 0 through 1.
 */
using UnityEngine;

/// <summary>
/// Values are edited in the inspector and stored in the asset. Range only limits the slider, so
/// code that sets a field directly can store a value outside 0 to 1.
/// </summary>
public class Music : ScriptableObject
{
  /// <summary>
  /// A new track needs its own field here, with the same Range and a default of 1, to match the
  /// others.
  /// </summary>
  [Range(0f, 1f)]
  public float musicAPMLevel1Volume = 1f;
  [Range(0f, 1f)]
  public float musicAPMLevel2Volume = 1f;
  [Range(0f, 1f)]
  public float musicAPMLevel5Volume = 1f;
  [Range(0f, 1f)]
  public float musicAPMLevel6Volume = 1f;
  [Range(0f, 1f)]
  public float musicAPMLevel7Volume = 1f;
  [Range(0f, 1f)]
  public float musicAPMLevel8Volume = 1f;
  [Range(0f, 1f)]
  public float musicMLFACozyAfternoonsVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFADancingOperatorsVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFAEvolvingCitiesVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFAFastLanesLightRainVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFAForestBathingVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFAFugueForOneSyntheticHeartVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFAGroundControlVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFAMarchOfTheWakingLightsVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFANightTimeVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFASlightlyAcrossVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFATheLongestYearVolume = 1f;
  [Range(0f, 1f)]
  public float musicMLFAYouWereAlwaysInTheRightPlaceVolume = 1f;
  [Range(0f, 1f)]
  public float musicMWThinkVolume = 1f;
  [Range(0f, 1f)]
  public float musicOmgivandeLyckaVolume = 1f;
  [Range(0f, 1f)]
  public float musicSSEternalVolume = 1f;
  [Range(0f, 1f)]
  public float musicSSFloatingVolume = 1f;
  [Range(0f, 1f)]
  public float musicSSOrbitVolume = 1f;
  [Range(0f, 1f)]
  public float musicSSSupernovaVolume = 1f;
  [Range(0f, 1f)]
  public float musicVOYANewWorldVolume = 1f;
  [Range(0f, 1f)]
  public float musicVOYBenignSpeciesVolume = 1f;
  [Range(0f, 1f)]
  public float musicVOYCosmicTempleVolume = 1f;
  [Range(0f, 1f)]
  public float musicVOYFixingTheShipVolume = 1f;
  [Range(0f, 1f)]
  public float musicVOYHomesickForEarthVolume = 1f;
  [Range(0f, 1f)]
  public float musicVOYOuterOrbitVolume = 1f;
  [Range(0f, 1f)]
  public float musicVOYTheGalaxyAwaitsVolume = 1f;
  [Range(0f, 1f)]
  public float musicVOYTheLastPlanetVolume = 1f;
}
