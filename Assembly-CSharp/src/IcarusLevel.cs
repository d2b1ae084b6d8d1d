/*
 * Holds a static registry of level definitions, keyed by scene name, which the static constructor
 * fills by calling UpdateLevelSet before any other use of the type. UpdateLevelSet loads thumbnail
 * and splash textures from Resources, builds one instance per level with the full constructor and
 * registers each through AddLevel. Other code reads the registry through AllLevels, OrderedLevels
 * or the string constructor, which copies a registered entry's fields into a new object.
 * PurchaseTest, run as a coroutine, settles IsFullVersion from the configuration or a store query
 * and then rebuilds the whole registry, so instances fetched earlier are no longer the ones
 * stored.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[Serializable]
public class IcarusLevel
{
    /// <summary>
    /// Starts false; PurchaseTest first resets it to the configured default and may then overwrite
    /// it from the offline-login check or the store reply.
    /// </summary>
    public static bool IsFullVersion; 
    /// <summary>
    /// Every name in this list is a sceneName that UpdateLevelSet registers; this initializer runs
    /// before the static constructor body.
    /// </summary>
    public static List<string> DemoLevels = new List<string>(new string[]
    {
        "clearskies",
        "night",
        "darkandstormy",
        "aceshigh",
        "sunset",
        "gathering",
        "cyclone"
    });
    /// <summary>
    /// Sort key for OrderedLevels; the registered set uses each number from 1 to 23 exactly once.
    /// </summary>
    public int levelNumber;
    /// <summary>
    /// Key in the registry, so it must be unique, and leads lists refer to other entries by this
    /// value.
    /// </summary>
    public string sceneName = "";
    public string menuName = "";
    public Difficulty difficulty;
    public ScoringMode scoringMode;
    public bool allowCustomizer = true;
    /// <summary>
    /// Scene names of other registered levels; empty from the default constructor, but null for an
    /// entry built with a null list, such as thebreach.
    /// </summary>
    public string[] leads;
    public Rect mapPosition;
    public Vector2 linePosition;
    public Texture2D icon;
    public Texture2D splashScreen;
    public Texture2D line;
    public Texture2D lineSelect;
    public float distance;
    public int cargo;
    /// <summary>
    /// Static, so Unity's serializer skips it; UpdateLevelSet replaces it with a new dictionary on
    /// every call.
    /// </summary>
    static Dictionary<string, IcarusLevel> levels;

    public IcarusLevel()
    {
        // Gives leads a non-null default; the other constructors chain here first and may then
        // overwrite it.
        leads = new string[0];
    }

    public IcarusLevel(string otherName)
        : this()
    {
        // A null otherName makes the dictionary lookup throw ArgumentNullException. On a miss,
        // sceneName stays empty and, outside the editor, distance and cargo stay zero.
        if(levels.ContainsKey(otherName))
        {
            // Copy is shallow: leads and the textures are shared with the registered entry, so
            // changing an element of leads changes both objects.
            Copy(levels[otherName]);
        }
        else if(UnityEngine.Application.isEditor)
        {
            // Editor-only fallback, so an unregistered scene opened in the editor still gets a
            // distance of 30000 and cargo of 10000.
            distance = 30000;
            cargo = 10000;
        }
    }

    public IcarusLevel(int number, string key, string name, Difficulty d, ScoringMode s, bool customize, string[] leads, Rect mapPosition, Vector2 linePosition, Texture2D icon, Texture2D splash, float distance, int cargo, string line)
        : this()
    {
        this.levelNumber = number;
        this.sceneName = key;
        this.menuName = name;
        this.difficulty = d;
        this.scoringMode = s;
        this.allowCustomizer = customize;
        this.mapPosition = mapPosition;
        this.linePosition = linePosition;
        this.icon = icon;
        this.splashScreen = splash;
        // Overrides the empty default even when the caller passes null.
        this.leads = leads;
        this.distance = distance;
        this.cargo = cargo;
        // A null or empty line name skips loading and leaves line and lineSelect null; otherwise
        // both come from Resources, the second under the same name with SLCT appended, and either
        // is null if no Texture2D is found.
        if(line != null && line != "")
        {
            this.line = Resources.Load(line) as Texture2D;
            this.lineSelect = Resources.Load(line + "SLCT") as Texture2D;
        }
    }

    /// <summary>
    /// Runs once before the first use of any static member or constructor, so levels exists before
    /// the string constructor or AllLevels reads it.
    /// </summary>
    static IcarusLevel()
    {
        UpdateLevelSet();
    }

    static void AddLevel(IcarusLevel lvl)
    {
        // Dictionary.Add throws ArgumentException if a second level uses the same sceneName, so
        // every key in UpdateLevelSet must be distinct.
        levels.Add(lvl.sceneName, lvl);
    }

    /// <summary>
    /// Lets each entry write its leads inline as list("a", "b"); the params array is returned as
    /// built.
    /// </summary>
    static string[] list(params string[] strings)
    {
        return strings;
    }

    public void Copy(IcarusLevel other)
    {
        this.levelNumber = other.levelNumber;
        this.sceneName = other.sceneName;
        this.menuName = other.menuName;
        this.difficulty = other.difficulty;
        this.scoringMode = other.scoringMode;
        this.allowCustomizer = other.allowCustomizer;
        this.mapPosition = other.mapPosition;
        this.linePosition = other.linePosition;
        this.icon = other.icon;
        this.splashScreen = other.splashScreen;
        this.leads = other.leads;
        this.distance = other.distance;
        this.cargo = other.cargo;
        this.line = other.line;
        this.lineSelect = other.lineSelect;
    }

    public static void UpdateLevelSet()
    {
        // A fresh dictionary on every call, so rebuilding never collides with keys from the
        // previous set.
        levels = new Dictionary<string, IcarusLevel>();
        // Each texture is loaded once per call and may be handed to several entries; a missing
        // resource leaves its variable null, and every entry using it gets a null texture.
        Texture2D aceshigh = Resources.Load("SylkaToKesh") as Texture2D;
        Texture2D darkandstormy = Resources.Load("SylkaToFaull") as Texture2D;
        Texture2D clearskies = Resources.Load("TuraToFaberia") as Texture2D;
        Texture2D night = Resources.Load("TuraToVirna") as Texture2D;
        Texture2D sunset = Resources.Load("NalmToParrin") as Texture2D;
        Texture2D gathering = Resources.Load("NalmToSylka") as Texture2D;
        Texture2D cyclone = Resources.Load("AnvalaToEllius") as Texture2D;
        Texture2D duststorm = Resources.Load("AnvalaToSahn") as Texture2D;
        Texture2D snowraid = Resources.Load("ParrinToKian") as Texture2D;
        Texture2D snowpursuit = Resources.Load("KianToParrin") as Texture2D;
        Texture2D eyeofthestorm = Resources.Load("KeshToAnvala") as Texture2D;
        Texture2D heatlightning = Resources.Load("KeshToSylka") as Texture2D;
        Texture2D ashes = Resources.Load("ParitusToNalm") as Texture2D;
        Texture2D scorched = Resources.Load("FaullToRamad") as Texture2D;
        Texture2D broadsidebattle = Resources.Load("FaullToVirna") as Texture2D;
        Texture2D intotbthebreachalso = Resources.Load("IntoTheBreachArt") as Texture2D;
        Texture2D warzone = Resources.Load("VirnaToFaull") as Texture2D;
        Texture2D darkandstormy2 = Resources.Load("VirnaToTura") as Texture2D;

        Texture2D scorched2 = Resources.Load("UrhaiToTura") as Texture2D;
        Texture2D sunrise2 = Resources.Load("SahnToTura") as Texture2D;

        Texture2D vassalraid = Resources.Load("RamadToPila") as Texture2D;
        Texture2D waroftheplates = Resources.Load("ParrinToKesh") as Texture2D;
        Texture2D eyeofthestrom2 = Resources.Load("ElliusToUrhai") as Texture2D;
        Texture2D fire = Resources.Load("thumbFire") as Texture2D;
        Texture2D gabriel = Resources.Load("thumbGabriel") as Texture2D;
        Texture2D future = Resources.Load("thumbFuture") as Texture2D;
        Texture2D gabriel2 = Resources.Load("thumbGabriel2") as Texture2D;
        Texture2D help = Resources.Load("thumbHelp") as Texture2D;
        Texture2D hillcity = Resources.Load("thumbHillCity") as Texture2D;
        Texture2D icarusyard = Resources.Load("thumbIcarusYard") as Texture2D;
        Texture2D intothebreach = Resources.Load("thumbIntoTheBreach") as Texture2D;
        Texture2D north = Resources.Load("thumbNorth") as Texture2D;
        Texture2D oldman = Resources.Load("thumbOldMan") as Texture2D;
        Texture2D plane = Resources.Load("thumbPlane") as Texture2D;
        Texture2D ramad = Resources.Load("thumbRamad") as Texture2D;
        Texture2D ruins = Resources.Load("thumbRuins") as Texture2D;
        Texture2D silhouette = Resources.Load("thumbSilhouette") as Texture2D;
        Texture2D snowbase = Resources.Load("thumbSnowBase") as Texture2D;
        Texture2D sylka = Resources.Load("thumbSylka") as Texture2D;
        Texture2D tura = Resources.Load("thumbTura") as Texture2D;
        Texture2D yurt = Resources.Load("thumbYurt") as Texture2D;
        Texture2D mercenary = Resources.Load("thumbMercenary") as Texture2D;
        Texture2D sunrise = Resources.Load("thumbSunrise") as Texture2D;
        
        // Argument order is number, sceneName, menuName, difficulty, scoring mode, customizer
        // flag, leads, map rect, line position, icon, splash, distance, cargo and line texture
        // name. Every name used in a leads list is registered in this method, so renaming a
        // sceneName means updating the lists that point to it.
        AddLevel(new IcarusLevel(
            2,
            "clearskies",
            "Clear Skies",
            Difficulty.Medium,
            ScoringMode.Distance,
            false,
            list("sunset", "gathering"),
            new Rect(94f, 156f, 220f, 240f),
            new Vector2(100, 154),
            plane,
            ashes,
            15263f,
            2000,

            "ParitusNalm"));

        AddLevel(new IcarusLevel(
            5,
            "night",
            "Night Battle",
            Difficulty.Medium,
            ScoringMode.Distance,
            true,
            list("aceshigh", "sunrise"),
            new Rect(544f, 548f, 170f, 170f),
            new Vector2(460, 522),
            sylka,
            darkandstormy,
            15027f,
            5000,
            "SylkaFaull"));

        AddLevel(new IcarusLevel(
            6,
            "darkandstormy",
            "Dark and Stormy",
            Difficulty.Hard,
            ScoringMode.Distance,
            true,
            list("cyclone"),
            new Rect(534f, 388f, 140f, 140f),
            new Vector2(459, 315),
            mercenary,
            aceshigh,
            20562f,
            5000,
            "SylkaKesh"));

        AddLevel(new IcarusLevel(
            10,
            "aceshigh",
            "Aces High",
            Difficulty.Medium,
            ScoringMode.Distance,
            true,
            list("broadsides"),
            new Rect(700f, 720f, 100, 140),
            new Vector2(600, 685),
            ruins,
            scorched,
            22013f,
            8000,
            "FaullRamad"));

        AddLevel(new IcarusLevel(
            13,
            "broadsides",
            "Broadside Battle",
            Difficulty.Hard,
            ScoringMode.Distance,
            true,
            list("thebreach"),
            new Rect(814f, 775f, 200f, 100f),
            new Vector2(710, 714),
            ramad,
            vassalraid,
            20782f,
            8000,
            "RamadPila"));

        AddLevel(new IcarusLevel(
            7,
            "wastes",
            "The Wastes",
            Difficulty.Hardest,
            ScoringMode.Distance,
            true,
            list("cyclone", "darkandstormy2"),
            new Rect(540f, 288f, 110f, 80f),
            new Vector2(360, 224),
            icarusyard,
            waroftheplates,
            24674f,
            10000,
            "ParrinKesh"));

        AddLevel(new IcarusLevel(
            16,
            "duststorm",
            "Dust Storm",
            Difficulty.Hardest,
            ScoringMode.Distance,
            true,
            list("eye"),
            new Rect(927f, 148f, 180f, 120f),
            new Vector2(780, 104),
            silhouette,
            cyclone,
            20996f,
            10000,
            "AnvalaEllius"));

        AddLevel(new IcarusLevel(
            12,
            "cyclone",
            "Cyclone",
            Difficulty.Hardest,
            ScoringMode.Distance,
            true,
            list("duststorm", "heatlightning"),
            new Rect(692f, 272f, 200f, 100f),
            new Vector2(640, 204),
            help,
            eyeofthestorm,
            21328f,
            10000,
            "KeshAnvala"));

        AddLevel(new IcarusLevel(
            8,
            "snowraid",
            "Snow Raid",
            Difficulty.Hardest,
            ScoringMode.Distance,
            true,
            list("snowpursuit"),
            new Rect(483f, 130f, 100f, 110f),
            new Vector2(360, 34),
            snowbase,
            snowraid,
            21052f,
            10000,
            "ParrinKian"));

        AddLevel(new IcarusLevel(
            9,
            "snowpursuit",
            "Snow Pursuit",
            Difficulty.Hardest,
            ScoringMode.Distance,
            true,
            list("wastes"),
            new Rect(559f, 151f, 118f, 135f),
            new Vector2(360, 34),
            north,
            snowpursuit,
            21052f,
            10000,
            "KianParrin"));

        AddLevel(new IcarusLevel(
            20,
            "warzone",
            "War Zone",
            Difficulty.Hardest,
            ScoringMode.Distance,
            true,
            list("thebreach"),
            new Rect(1155f, 643f, 100f, 100f),
            new Vector2(1120, 584),
            tura,
            clearskies,
            27304f,
            10000,
            "TuraFaberia"));

        AddLevel(new IcarusLevel(
            4,
            "gathering",
            "Gathering Storm",
            Difficulty.Hardest,
            ScoringMode.Distance,
            true,
            list("snowraid", "wastes"),
            new Rect(341f, 295f, 172f, 102f),
            new Vector2(250, 225),
            oldman,
            sunset,
            21623f,
            6000,
            "NalmParrin"));

        AddLevel(new IcarusLevel(
            3,
            "sunset",
            "Sunset",
            Difficulty.Medium,
            ScoringMode.Distance,
            true,
            list("night", "darkandstormy"),
            new Rect(342f, 417f, 170f, 130f),
            new Vector2(250, 374),
            future,
            gathering,
            12544f,
            5000,
            "NalmSylka"));

        AddLevel(new IcarusLevel(
            15,
            "heatlightning",
            "Heat Lightning",
            Difficulty.Hard,
            ScoringMode.Distance,
            true,
            list("ashes"),
            new Rect(930f, 277f, 164f, 95f),
            new Vector2(781, 204),
            hillcity,
            duststorm,
            22781f,
            8000,
            "AnvalaSahn"));

        AddLevel(new IcarusLevel(
            17,
            "ashes",
            "Ashes",
            Difficulty.Hard,
            ScoringMode.Distance,
            true,
            list("warzone", "hotday2"),
            new Rect(1087f, 380f, 85f, 217f),
            new Vector2(1080, 272),
            fire,
            sunrise2,
            18045f,
            10000,
            "SahnTura"));

        AddLevel(new IcarusLevel(
            18,
            "eye",
            "Eye of the Storm",
            Difficulty.Hardest,
            ScoringMode.Distance,
            true,
            list("acidrain"),
            new Rect(1140f, 170f, 170f, 180f),
            new Vector2(1080, 104),
            yurt,
            eyeofthestrom2,
            21004f,
            10000,
            "ElliusUrhai"));

        AddLevel(new IcarusLevel(
            19,
            "acidrain",
            "Acid Rain",
            Difficulty.Hardest,
            ScoringMode.Distance,
            true,
            list("warzone", "hotday2"),
            new Rect(1163f, 375f, 170f, 220f),
            new Vector2(1080, 275),
            gabriel,
            scorched2,
            21709f,
            10000,
            "UrhaiTura"));

        AddLevel(new IcarusLevel(
            11,
            "sunrise",
            "Sunrise",
            Difficulty.Hard,
            ScoringMode.Distance,
            true,
            list("hotday"),
            new Rect(740f, 567f, 153f, 136f),
            new Vector2(600, 494),
            sunrise,
            broadsidebattle,
            16533f,
            10000,
            "FaullVirna"));

        AddLevel(new IcarusLevel(
            14,
            "hotday",
            "Scorched",
            Difficulty.Hard,
            ScoringMode.Distance,
            true,
            list("warzone"),
            new Rect(930f, 553f, 190f, 80f),
            new Vector2(842, 474),
            gabriel2,
            darkandstormy2,
            20802f,
            10000,
            "VirnaTura"));

        // The only Survival entry: leads is null rather than empty, its map rect has zero size and
        // its distance is 1.
        AddLevel(new IcarusLevel(
            1,
            "thebreach",
            "Into the Breach",
            Difficulty.Survival,
            ScoringMode.Survival,
            true,
            null,
            new Rect(148, 226, 0, 0),
            new Vector2(1087, 750),
            intothebreach,
            intotbthebreachalso,
            1f,
            10000,
            "intothebreach"));

        // This and the next two entries reuse the map rect, line position and line texture of
        // darkandstormy, sunrise and hotday under new keys and numbers 21 to 23, each with a null
        // icon.
        AddLevel(new IcarusLevel(
            21,
            "darkandstormy2",
            "Dark and Stormy",
            Difficulty.Hard,
            ScoringMode.Distance,
            true,
            list("night"),
            new Rect(534f, 388f, 140f, 140f),
            new Vector2(459, 315),
            null,
            heatlightning,
            20562f,
            5000,
            "SylkaKesh"));

        AddLevel(new IcarusLevel(
            22,
            "sunrise2",
            "Sunrise",
            Difficulty.Hard,
            ScoringMode.Distance,
            true,
            list("aceshigh"),
            new Rect(740f, 567f, 153f, 136f),
            new Vector2(600, 494),
            null,
            warzone,
            16533f,
            10000,
            "FaullVirna"));

        AddLevel(new IcarusLevel(
            23,
            "hotday2",
            "Scorched",
            Difficulty.Hard,
            ScoringMode.Distance,
            true,
            list("sunrise2"),
            new Rect(930f, 553f, 190f, 80f),
            new Vector2(842, 474),
            null,
            night,
            20802f,
            10000,
            "VirnaTura"));
    }

    // Function to update level full/demo set when user purchases the full version.
    public static IEnumerator PurchaseTest()
    {
        // Reset first so every path starts from the configured default; a skipped or failed store
        // query leaves this value in place.
        IsFullVersion = DistributionConfig.DefaultFullVersion;
        if (DistributionConfig.NetworkEnabled)
        {
            // Standalone builds that cannot connect but allow offline login are treated as full
            // without querying the store.
            if (MideRex.IsStandalone && MuseLoginWindow.CannotConnect && MuseLoginWindow.OfflineLogin)
            {
                IcarusLevel.IsFullVersion = true; 
            }
            else
            {
                WWW www = MelbeTix.StoreManager.IsPurchased(MelbeTix.GameConfig.GameSetting.FullVersionItemId);
                // Suspends until the request finishes, so PurchaseTest only gets past here when
                // started with StartCoroutine and stepped by Unity.
                yield return www;
                // Only a reply with data and no error changes IsFullVersion.
                if (www.data != null && www.error == null)
                {
                    IsFullVersion = MelbeTix.StoreManager.ParsePurchased(www.data);
                }
            }
        } 
        // Always rebuilds the registry, even when nothing changed; callers holding instances from
        // before keep the old objects.
        UpdateLevelSet();
    }

    //Function to return all levels. 
    public static IcarusLevel[] AllLevels()
    {
        // A new array on each call, holding the same shared instances; order follows dictionary
        // enumeration, which is not guaranteed, so use OrderedLevels when order matters.
        return new List<IcarusLevel>(levels.Values).ToArray();
    }

    class LevelSorter : Comparer<IcarusLevel>
    {
        public override int Compare(IcarusLevel one, IcarusLevel two)
        {
            // Ascending by levelNumber: comparing 2 with 5 gives -3, so the level numbered 2 comes
            // first.
            return one.levelNumber - two.levelNumber;
        }
    }

    public static IcarusLevel[] OrderedLevels()
    {
        List<IcarusLevel> ordered = new List<IcarusLevel>(IcarusLevel.AllLevels());
        // List.Sort is unstable, but the registered numbers are distinct, so the result runs from
        // thebreach (1) to hotday2 (23).
        ordered.Sort(new LevelSorter());
        return ordered.ToArray();
    }
}
