/*
 * Keeps at most one of two particle objects playing to match the chosen Level. Both stop on Start.
 * SetLevel returns early when the level is unchanged, so the per-frame calls from DualObject do
 * not restart the particles.
 */
using UnityEngine;

public class DualObjectCharge : MonoBehaviour {
    public enum Level {
        None,
        A,
        B,
    }
    public GameObject levelA;
    public GameObject levelB;
    
    private Level _level;

    void Start() {
        Util.StopParticles(levelA, false);
        Util.StopParticles(levelB, false);
    }

    public void SetLevel(Level level) {
        if (_level == level) {
            return;
        }
        _level = level;

        switch (_level) {
            case Level.None: {
                Util.StopParticles(levelA, false);
                Util.StopParticles(levelB, false);
                break;
            }
            case Level.A: {
                Util.PlayParticles(levelA);
                Util.StopParticles(levelB, false);
                break;
            }
            case Level.B: {
                Util.StopParticles(levelA, false);
                Util.PlayParticles(levelB);
                break;
            }
        }
    }

}
