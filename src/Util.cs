using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// General helpers that are expected to be used in many places.
public static partial class Util {
    /// <summary>
    /// Hits on any of these layers count for shots; the string names must match the project's layer
    /// names exactly, or GetMask drops them from the mask.
    /// </summary>
    public static readonly LayerMask shootableMask = LayerMask.GetMask(
        "Player",
        "Terrain",
        "NonStaticTerrain",
        "MovingEnemy",
        "StationaryEnemy"
    );

    public const float ShotHeightOffset = 0.56f;

    // Return a copy of the color c with the specified alpha.
    public static Color WithAlpha(this Color c, float alpha) {
        return new Color(c.r, c.g, c.b, alpha);
    }

    // Return a layer mask of all layers that are not these layers.
    //
    // Default layer mask is 4294967291, which is 0xFFFFFFFB.
    public static LayerMask NotLayers(params string[] layers) {
        // Intersecting with DefaultRaycastLayers keeps layers that are excluded by default out of
        // the result, so inverting never re-enables them.
        return ~LayerMask.GetMask(layers) & Physics.DefaultRaycastLayers;
    }

    public static LayerMask NotLayers(LayerMask notMask) {
        return ~notMask & Physics.DefaultRaycastLayers;
    }

    public static LayerMask EnemyTargetingLayers() {
        // Projectile and Mover are excluded so an enemy's view is not blocked by projectiles or by
        // Mover objects.
        return NotLayers("Projectile", "Mover");
    }

    // true if target is reachable in ~a flat horizontal line. (at present just raycasts a flat line, no spherecast...)
    public static bool HasFlatLineOfSight(Vector3 from, GameObject to, LayerMask? mask = null) {
        Vector3 dir = to.transform.position - from;
        // Flattening the direction keeps the ray level at the height of from, so a target above or
        // below that plane is missed.
        dir.y = 0;
        // Only the first hit counts, so anything on the mask in front of the target blocks the
        // view. Range is fixed at 12 units.
        if (Physics.Raycast(from, dir, out RaycastHit rcHit, 12f, mask ?? Physics.DefaultRaycastLayers) &&
            rcHit.collider.gameObject == to) {
            return true;
        }
        return false;
    }

    // true if target is reachable in a line
    //
    // Default layer mask is 4294967291, which is 0xFFFFFFFB.
    public static bool HasLineOfSight(Vector3 from, GameObject to, LayerMask? mask = null) {
        Vector3 dir = to.transform.position - from;
        // Same as the flat check but along the true 3D direction, with a 25 unit range.
        if (Physics.Raycast(from, dir, out RaycastHit rcHit, 25f, mask ?? Physics.DefaultRaycastLayers) &&
            rcHit.collider.gameObject == to) {
            return true;
        }
        return false;
    }

    // true if the given gameObject is part of the given layer mask(s)
    public static bool IsInLayerMask(GameObject obj, LayerMask layerMask) {
        // A mask of several layers still works because each layer is one bit. For example, layer 3
        // tests bit value 8.
        return (layerMask.value & (1 << obj.layer)) > 0;
    }

    // shift a position over the x axis by the given world offset (to be used for terrain lookups)
    public static Vector3 GetDualPos(Vector3 src, float worldOffset) {
        // Moves x across to the mirrored half by twice the offset, toward the other sign. At x = 0
        // Sign returns 1, so the point moves to the negative side.
        src.x -= Mathf.Sign(src.x) * worldOffset * 2;
        // Snapping to the cell centre lets the result map to exactly one Cell3. For example, x 3.7
        // becomes 3.5.
        src.x = Mathf.Floor(src.x) + 0.5f;
        src.z = Mathf.Floor(src.z) + 0.5f;
        return src;
    }

    public static Cell3 GetDualCell(Cell3 src, float worldOffset) {
        return GetDualPos(src.center, worldOffset).ToCell3();

    }

    // Does this grid position:
    // 1. have free space above it?
    // 2. have free space below it in the other world?
    // 3. have free space below it?
    // 4. have a ramp below it in the other world?
    // 5. not have an interactable in it?
    public static bool IsTeleportSafeGrid(Cell3 cellPos, bool interactablesOk, bool telefollow, bool isRamp) {
        TerrainDb db = TerrainDb.Get();

        // A ramp at the destination is rejected unless the caller is placing something on a ramp.
        if (!isRamp && db.TraversabilityAt(cellPos) == TerrainBlock.Traversability.Ramp) {
            return false;
        }

        // The cell must stand on flat ground. Ramps and empty cells below both fail.
        if (db.TraversabilityAt(cellPos.down) != TerrainBlock.Traversability.Flat) {
            return false;
        }

        float worldOffset = CameraController.Get().worldhalfOffsetX;
        Cell3 lowerInOtherWorld = Util.GetDualCell(cellPos, worldOffset);
        // Any terrain occupying the mirrored cell blocks the spot.
        if (db[lowerInOtherWorld]) return false;

        if (!interactablesOk) {
            if (Interactable.Exists(lowerInOtherWorld)) return false;
        }

        // items on telefollowers try to follow the telefollower to its destination.
        if (telefollow) {
            // This check sits after the terrain checks, so an occupied or unsupported spot can
            // never be rescued by a telefollower.
            TerrainBlock playerBelowCell = db[cellPos.down];
            if (playerBelowCell != null &&
                playerBelowCell.gameObject.TryGetComponent(out TeleportFollower teleFollowHere) &&  // is the telefollower over where the player is currently?
                IsTeleportSafeGrid(playerBelowCell.transform.position.ToCell3(), false, true, false)  // is the telefollower going to land somewhere safely?
                ) {
                return true;  // the player can safely land there because the telefollower will be there to take them somewhere nice when they teleport
            }
        }

        // The final requirement is flat ground under the mirrored cell.
        return TerrainDb.Get().TraversabilityAt(lowerInOtherWorld.down) == TerrainBlock.Traversability.Flat;
    }

    // are the two world positions in the same world?
    public static bool IsInSameWorld(Vector3 a, Vector3 b) => Mathf.Sign(a.x) == Mathf.Sign(b.x);

    // create an exception (useful for switch statement defaults)
    public static System.Exception InvalidEnumValue<TEnum>(TEnum v) =>
        new System.Exception($"Invalid enum of type {typeof(TEnum)}: {v}");

    // Like Physics.RaycastNonAlloc, but output is sorted by increasing distance.
    public static int SortedRaycastNonAlloc(Vector3 origin, Vector3 dir, RaycastHit[] hits, float dist, int layerMask) {
        // RaycastNonAlloc returns hits in no particular order and at most hits.Length of them.
        // Only the first hitCount entries are sorted here.
        int hitCount = Physics.RaycastNonAlloc(origin, dir, hits, dist, layerMask);
        for (int i = 0; i < hitCount - 1; ++i) {
            for (int j = i + 1; j < hitCount; ++j) {
                // Uses a simple exchange sort in place, which is quadratic but allocates nothing.
                // Hits at equal distance may swap.
                if (hits[i].distance >= hits[j].distance) {
                    (hits[i], hits[j]) = (hits[j], hits[i]);
                }
            }
        }
        return hitCount;
    }

    public static Vector3 ScreenToWorldDir(Vector3 worldPos, Vector2 screenDir) {
        // Each world half has its own camera, so the camera is picked from the x position.
        Camera cam = CameraController.Get().GetCameraForPos(worldPos.x);
        Vector3 playerScreen = cam.WorldToScreenPoint(worldPos);
        // A 30 pixel step along the screen direction gives the point to project back into the
        // world.
        Vector2 offsetScreen = new Vector2(playerScreen.x, playerScreen.y) + screenDir.normalized * 30;

        Ray ray = cam.ScreenPointToRay(offsetScreen);

        // The horizontal plane through worldPos turns the screen step into a ground-plane
        // direction. If the ray misses the plane, rayDist is 0.
        Plane p = new Plane(Vector3.up, worldPos);
        p.Raycast(ray, out float rayDist);

        Vector3 toOffsetWorld = ray.GetPoint(rayDist) - worldPos;
        toOffsetWorld.y = 0f;
        return toOffsetWorld.normalized;
    }

    // print a float with up to N decimals, e.g. FormatFloat(42.042, 1) = "42"
    public static string FormatFloat(float f, int maxDecimals = 5) {
        string fmt = "{0:0.";
        // Each # adds one optional decimal place. With maxDecimals 0 the format is "0.", which
        // rounds to a whole number.
        for (int i = 0; i < maxDecimals; ++i) fmt += "#";
        fmt += "}";
        return string.Format(fmt, f);
    }

    public static Vector3 GetRelativeWorldPosition(Vector3 position) {
        CameraController cc = CameraController.Get();
        if (position.x < 0) {
            // Moves a position into coordinates relative to its own half. The sign picks the
            // direction, and x = 0 is treated as positive.
            position.x += cc.worldhalfOffsetX;
        } else {
            position.x -= cc.worldhalfOffsetX;
        }

        return position;
    }

    // enumerate all children of a GameObject
    public static IEnumerable<GameObject> ChildrenOf(GameObject obj) {
        Transform xform = obj.transform;
        for (var i = 0; i < xform.childCount; i++) {
            var child = xform.GetChild(i);
            yield return child.gameObject;
        }
    }

    // Child of the given GameObject with the given name, or null
    public static GameObject FindChildByName(this GameObject parent, string name) {
        foreach (var child in ChildrenOf(parent)) {
            if (child.name == name) return child;
        }

        return null;
    }

    // Child of the given GameObject whose name starts with the given prefix, or null
    public static GameObject FindChildWithNamePrefix(this GameObject parent, string prefix) {
        foreach (var child in ChildrenOf(parent)) {
            if (child.name.StartsWith(prefix)) return child;
        }

        return null;
    }

    // Walk through all nodes in the hierarchy rooted at the given node using a depth-first pre-order traversal.
    public static void WalkHierarchy(GameObject root, System.Action<GameObject> visitor) {
        // Visits the parent before its children. Recursion depth equals the hierarchy depth.
        visitor(root);
        foreach (var child in ChildrenOf(root)) {
            WalkHierarchy(child, visitor);
        }
    }

    // Enumerate all of the cells in the volume described by the two points, inclusively.
    public static IEnumerable<Cell3> EnumerateVolume(Cell3 start, Vector3Int size) {
        // The limit is exclusive, so a size of (2,1,1) yields two cells. A zero or negative size
        // yields nothing.
        Cell3 limit = start + size;

        for (int x = start.x; x < limit.x; ++x) {
            for (int y = start.y; y < limit.y; ++y) {
                for (int z = start.z; z < limit.z; ++z) {
                    yield return new Cell3(x, y, z);
                }
            }
        }
    }

    // Like EnumerateVolume, but it only enumerates over the shell of the volume, not its contents.
    public static IEnumerable<Cell3> EnumerateVolumeShell(Cell3 start, Vector3Int size) {
        // This max is inclusive, whereas setting up max by adding size to start would define it as exclusive.
        Vector3Int max = start.ToVector3Int() + size - Vector3Int.one;

        for (int x = start.x; x <= max.x; ++x) {
            for (int y = start.y; y <= max.y; ++y) {
                for (int z = start.z; z <= max.z; ++z) {
                    // A cell is on the shell if any coordinate lies on a face. A size of 1 on any
                    // axis returns the whole slab.
                    if (
                        (y == start.y || y == max.y) ||
                        (x == start.x || x == max.x) ||
                        (z == start.z || z == max.z)
                    ) {
                        yield return new Cell3(x, y, z);
                    }
                }
            }
        }
    }

    // Like IEnumerable.FirstOrDefault(), but returns the index rather than the element.
    public static int FindIndex<T>(IEnumerable<T> e, System.Func<T, bool> pred) {
        int result = 0;
        foreach (T val in e) {
            if (pred(val)) {
                return result;
            }
            ++result;
        }
        // Returns -1 when nothing matches, including on an empty sequence.
        return -1;
    }

    public static void LogNoStacktrace(string s) {
        var oldStackLevel = Application.GetStackTraceLogType(LogType.Log);
        // The stack trace setting is global, so it is restored at once after a single log line. An
        // exception inside Debug.Log would leave it changed.
        Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
        Debug.Log(s);
        Application.SetStackTraceLogType(LogType.Log, oldStackLevel);
    }

    // Floor the given position's Y component.
    public static Vector3 ToGroundHeight(Vector3 v) {
        float newy = Mathf.Floor(v.y);
        return new Vector3(v.x, newy, v.z);
    }

    // Return the current unix time, in seconds.
    public static long CurrentUnixTimeSeconds() {
        var now = System.DateTimeOffset.Now;
        return now.ToUnixTimeSeconds();
    }

    // Format count of seconds as MM:SS
    public static string FormatMinutesSeconds(long seconds) {
        long minutes = seconds / 60;
        // Minutes are not wrapped at 60, so 3700 seconds gives "61:40". Negative input gives
        // negative parts.
        seconds %= 60;
        return $"{minutes:00}:{seconds:00}";
    }

    // Remove the last ".extension" from the end of a path, if it exists.
    public static string StripPathExtension(string path) {
        var pathParts = path.Split(".");
        if (pathParts.Length < 2) return path;
        // A dot that sits only in a directory name, such as "a.b/c", leaves the path unchanged.
        if (pathParts[^1].Contains("/")) return path;
        return string.Join(".", pathParts[..^1]);
    }

    // Try to convert an AssetDatabase asset path, to a path that can be loaded with Resources.Load,
    // by stripping off the path up to the first occurence of "Resources/".
    public static string ToLoadableResourcePath(string assetPath) {
        var pathParts = assetPath.Split("/");
        // Matches only a whole "Resources" path segment. When there are several, the first one
        // wins.
        var resourcesIdx = System.Array.IndexOf(pathParts, "Resources");
        if (resourcesIdx < 0) return null;
        return StripPathExtension(string.Join("/", pathParts[(resourcesIdx+1)..]));
    }

    public static WorldHalf GetWorldHalf(this Transform t) => GetWorldHalf(t.position.x);

    public static Vector3 GetColliderSize(Collider c) {
        if (c is BoxCollider box) {
            return box.size;
        } else if (c is SphereCollider sphere) {
            // Sizes are in the collider's local space, ignoring center and transform scale.
            return new Vector3(sphere.radius * 2, sphere.radius * 2, sphere.radius * 2);
        } else if (c is CapsuleCollider capsule) {
            var r = capsule.radius;
            var height = capsule.height;
            var direction = capsule.direction;
            var xyz = new[] { Vector3.right, Vector3.up, Vector3.forward };
            var collisionBox = Vector3.zero;
            for (int i = 0; i < xyz.Length; ++i) {
                // The long axis takes the full height, and the other two take the diameter. For
                // example, r 0.5, height 2 on y gives (1, 2, 1).
                var size = i == direction
                    ? xyz[i] * height
                    : xyz[i] * r * 2;
                collisionBox += size;
            }

            return collisionBox;
        } else if (c is MeshCollider mesh) {
            // Mesh bounds are in local space. A null sharedMesh throws here.
            return mesh.sharedMesh.bounds.size;
        } else {
            // Other collider types, such as WheelCollider or TerrainCollider, throw.
            throw new System.Exception($"unknown collider type {c.GetType()}");
        }
    }

    // Return true if terrain cell is ok to be teleported to(non solid, nonVISIBLE movable)
    // freespace above, solid ground below.
    public static bool TerrainCanTeleport(Cell3 cell, bool telefollow, bool isRamp) {
        TerrainDb db = TerrainDb.Get();
        // Climbs one cell at a time while each cell stays safe, stopping at the first cell that is
        // empty or not movable.
        while (IsTeleportSafeGrid(cell, false, telefollow, isRamp)) {
            if (isRamp) return true;
            // The cell is a struct parameter, so changing y here leaves the caller's value alone.
            ++cell.y;
            TerrainBlock potentialMover = db[cell];
            if (potentialMover == null) {
                return true;
            }

            if (!potentialMover.TryGetComponent(out MovableTerrainBlock mb)) {
                return true;
            }

            // a movable block is only passed over when it is carried by a teleport follower; otherwise this is not a safe spot.
            if (!(telefollow && potentialMover.TryGetComponent(out TeleportFollower _))) {
                return false;
            }
        }
        return false;
    }

    // Return the index `i` into `items` such that items[i] is closest to `val`
    public static int GetClosestIndex(float val, IEnumerable<float> items) {
        int bestIndex = -1;
        // An empty sequence returns -1. On ties the earliest index wins, because the test is
        // strict.
        float bestError = float.MaxValue;
        int index = 0;
        foreach (float item in items) {
            float error = Mathf.Abs(val - item);
            if (error < bestError) {
                bestIndex = index;
                bestError = error;
            }
            ++index;
        }
        return bestIndex;
    }

    public static void PlayParticles(GameObject fx) {
        var particles = fx.GetComponentsInChildren<ParticleSystem>();
        foreach (var p in particles) {
            p.Play();
        }
    }

    public static void StopParticles(GameObject fx, bool clearParticles = false) {
        var behaviour = clearParticles ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting;
        var particles = fx.GetComponentsInChildren<ParticleSystem>();
        foreach (var p in particles) {
            // Passing true also stops child systems. Clearing removes particles that are still
            // alive.
            p.Stop(true, behaviour);
        }
    }

    // Print seconds as HH:mm:ss
    public static string FormatDurationHHMMSS(this long seconds) {
        long minutes = seconds / 60;
        seconds %= 60;
        long hours = minutes / 60;
        minutes %= 60;

        // Hours are not wrapped, so 90000 seconds gives "25:00:00".
        return $"{hours:D2}:{minutes:D2}:{seconds:D2}";
    }

    // HACK - this is roughly-speaking the virtual memory use of the process. It is in no way holistic or normalized, but it does
    // seem to click upward with time.
    public static long GetMemoryUseBytes() {
        using var proc = System.Diagnostics.Process.GetCurrentProcess();
        proc.Refresh();
        return proc.VirtualMemorySize64;
    }

    // Class that sets the Physics.queriesHitBackfaces global with the given value and reverts it when the instance is disposed
    public class WithBackfaceCollision: System.IDisposable
    {
        /// <summary>
        /// Dispose restores the value captured at construction. Nested instances must be disposed
        /// in reverse order.
        /// </summary>
        private bool _prev;
        public WithBackfaceCollision() {
            _prev = Physics.queriesHitBackfaces;
            // Always sets the value to true. Nothing here takes a value as input.
            Physics.queriesHitBackfaces = true;
        }
        public void Dispose() {
            Physics.queriesHitBackfaces = _prev;
        }
    }

    // Return the gcd of the passed width and height to convert into an aspect ratio.
    public static (int, int) ResolutionToAspectRatio(int width, int height) {
        int gcd = MathUtil.GCD(width, height);
        // A width and height of both 0 would make the divisor 0 and throw, depending on
        // MathUtil.GCD.
        return (width / gcd, height / gcd);
    }

    // Return a filename (just the filename, not any parent directories) like `{prefix}yyyyMMdd-XXX{suffix}` where `yyyyMMdd` is the current date and `XXX`
    // is the 0-padded filename index to avoid conflicts. This function is potentially expensive - it checks each index until it finds a free one.
    public static string GetFreeDatestampedFilename(string parentDir, string prefix, string suffix) {
        // Uses the local date. The index grows past 999 as needed, widening the name.
        string datestamp = System.DateTime.Today.ToString("yyyyMMdd");
        int idx = 0;
        while (true) {
            string filename = $"{prefix}{datestamp}-{idx:000}{suffix}";
            // Between this check and the caller writing the file, another writer may take the same
            // name.
            if (!File.Exists(Path.Join(parentDir, filename))) return filename;
            ++idx;
        }
    }

    public class LogWithStackTraceLogType: System.IDisposable {
        private readonly StackTraceLogType _prev;
        private const LogType LogLevel = LogType.Log;
        public LogWithStackTraceLogType(StackTraceLogType t) {
            _prev = Application.GetStackTraceLogType(LogLevel);
            Application.SetStackTraceLogType(LogLevel, t);
        }
        public void Dispose() {
            Application.SetStackTraceLogType(LogLevel, _prev);
        }
    }

    public static void CopyDirRecursive(string src, string dst)
    {
        if (!Directory.Exists(src)) return;
        Directory.CreateDirectory(dst);
        foreach (var file in Directory.GetFiles(src))
            File.Copy(file, Path.Combine(dst, Path.GetFileName(file)));
        foreach (var dir in Directory.GetDirectories(src))
            CopyDirRecursive(dir, Path.Combine(dst, Path.GetFileName(dir)));
    }


}
