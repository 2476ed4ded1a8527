// Plain stand-in of the game's vanilla prefabs, recipes and status effects that the plugin looks up, built in code (written for this project).
using System.Collections.Generic;
using UnityEngine;
using ItemType = ItemDrop.ItemData.ItemType;

// All prefabs lie under one inactive container object, so they stay inert assets as in the game.
internal static partial class VanillaPrefabs
{
    private const string Materials = "Wood Stone Bronze FineWood Iron ElderBark BlackMetal BlackMarble YggdrasilWood Crystal DragonTear "
        + "BlackMetalScrap LeatherScraps Resin Feathers Guck Entrails Bloodbag FreezeGland WolfClaw SerpentScale Ooze Sap RoyalJelly "
        + "SulfurStone ProustitePowder CelestialFeather FrozenFuel Flax Barley Oat OatMilk Poteitr Kale Turnip Carrot Thistle Dandelion "
        + "ChickenEgg Fiddleheadfern PowderedDragonEgg SpiceForests SpicePlains SpiceDeepNorth BarleyFlour BreadDough MeadBaseTasty "
        + "MeadBaseHealthMinor MeadBaseStaminaMinor MeadBaseEitrMinor RawMeat DeerMeat WolfMeat LoxMeat SerpentMeat HareMeat AsksvinMeat "
        + "VoltureMeat MooseMeat FishRaw Coins";
    private const string Trophies = "TrophyBoar TrophyWolf TrophyLox TrophyGoblin TrophyEikthyr TrophyTheElder TrophyBonemass "
        + "TrophyDragonQueen TrophyGoblinKing TrophySeekerQueen TrophyFader FrozenKingDrop";
    // name:health:stamina:eitr
    private const string Foods = "Raspberry:7:20:0 Blueberries:8:25:0 Honey:8:35:0 MushroomYellow:10:30:0 Cloudberry:13:40:0 Onion:13:40:0 "
        + "MushroomMagecap:25:25:25 MushroomJotunPuffs:25:25:0 Vineberry:30:30:0 MushroomSmokePuff:15:15:0 Lingonberry:30:40:0 "
        + "QueensJam:14:40:0 Bread:23:70:0 CarrotSoup:15:45:0 CookedMeat:30:10:0 CookedDeerMeat:35:12:0 CookedWolfMeat:45:15:0 "
        + "CookedLoxMeat:50:16:0 CookedAsksvinMeat:70:24:0 FishCooked:45:15:0 FishWraps:70:23:0 FishAndBread:30:90:0 BlackSoup:50:17:0 "
        + "Sausages:55:18:0 SerpentStew:80:26:0 TurnipStew:18:55:0 WolfMeatSkewer:65:21:0 MashedMeat:60:20:0 MisthareSupreme:85:28:0 Salad:26:80:0";
    private static readonly string[] Feasts = { "FeastMeadows", "FeastBlackforest", "FeastSwamps", "FeastMountains", "FeastPlains", "FeastMistlands", "FeastAshlands", "FeastDeepNorth" };

    private static Transform s_root;
    private static Mesh s_box;
    private static Material s_pieceMat, s_itemMat;
    private static List<GameObject> s_all;
    private static Dictionary<string, GameObject> s_byName;
    // The names the game shows for its prefabs, by text key: "piece_cauldron" -> "Cauldron", "QueensJam" -> "Queens jam".
    internal static Dictionary<string, string> Names = new Dictionary<string, string>();

    internal static List<GameObject> Build(out List<Recipe> recipes, out List<StatusEffect> effects)
    {
        // All content is built in code as plain boxes with bare components, where the game loads
        // real models, effects and data from its assets.
        GameObject root = new GameObject("_VanillaPrefabs");
        root.SetActive(false);
        s_root = root.transform;
        s_all = new List<GameObject>();
        s_byName = new Dictionary<string, GameObject>();
        Names = new Dictionary<string, string>();
        s_box = BoxMesh();
        s_pieceMat = Mat("woodpiece", "Custom/Piece");
        s_itemMat = Mat("item", "Custom/Item");

        foreach (string n in new[] { "sfx_eat", "sfx_drink", "vfx_FireAddFuel", "vfx_creature_soothed" })
        {
            GameObject fx = New(n);
            if (n.StartsWith("sfx")) { fx.AddComponent<ZSFX>(); } else { Particles(fx, "particles", "fx"); }
            TimedDestruction kill = fx.AddComponent<TimedDestruction>();
            kill.m_timeout = 2f;
            kill.m_triggerOnAwake = true;
        }

        foreach (string n in Materials.Split(' ')) { Item(n, ItemType.Material, 0f, 0f, 0f); }
        foreach (string n in new[] { "Fish5", "Fish9", "Fish10", "Fish12" }) { Item(n, ItemType.Fish, 0f, 0f, 0f); }
        Item("FishingBait", ItemType.Ammo, 0f, 0f, 0f);
        foreach (string n in Trophies.Split(' ')) { Item(n, ItemType.Trophy, 0f, 0f, 0f); }
        foreach (string f in Foods.Split(' '))
        {
            string[] v = f.Split(':');
            Item(v[0], ItemType.Consumable, int.Parse(v[1]), int.Parse(v[2]), int.Parse(v[3]));
        }
        for (int i = 0; i < Feasts.Length; i++)
        {
            Item(Feasts[i], ItemType.Consumable, 35f + 10f * i, 35f + 10f * i, i >= 5 ? 10f * i : 0f);
            Item(Feasts[i] + "_Material", ItemType.Material, 0f, 0f, 0f);
        }

        effects = new List<StatusEffect>();
        // Each effect is a bare SE_Stats with only its name, text key and duration, while the
        // game's effects also carry stat changes, icons and tooltips.
        foreach (string n in new[] { "Wet:120", "Resting:20", "Rested:480", "Burning:6", "Cold:0", "Potion_tasty:600", "Potion_health_minor:10", "Potion_stamina_minor:120", "Potion_eitr_minor:120" })
        {
            SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
            se.name = n.Split(':')[0];
            se.m_name = "$se_" + se.name.ToLowerInvariant() + "_name";
            se.m_ttl = int.Parse(n.Split(':')[1]);
            effects.Add(se);
        }
        foreach (string n in new[] { "MeadTasty:Potion_tasty", "MeadHealthMinor:Potion_health_minor", "MeadStaminaMinor:Potion_stamina_minor", "MeadEitrMinor:Potion_eitr_minor" })
        {
            StatusEffect se = effects.Find(e => e.name == n.Split(':')[1]);
            se.m_startEffects = Fx("sfx_drink");
            Item(n.Split(':')[0], ItemType.Consumable, 0f, 0f, 0f).m_itemData.m_shared.m_consumeStatusEffect = se;
        }

        BuildPieces();
        BuildCreatures();
        BuildSecrets();
        BuildVictoryCreatures();
        BuildOutdoors();

        recipes = new List<Recipe>
        {
            Recipe("Recipe_QueensJam", "QueensJam", "piece_cauldron", "Raspberry:8,Blueberries:6"),
            Recipe("Recipe_BreadDough", "BreadDough", "piece_cauldron", "BarleyFlour:10"),
            Recipe("Recipe_MeadBaseTasty", "MeadBaseTasty", "piece_MeadCauldron", "Honey:10,Raspberry:10"),
        };
        // Only these three recipes exist here, where the game's ObjectDB holds recipes for every
        // craftable item.
        return s_all;
    }

    private static void BuildPieces()
    {
        GameObject bench = PieceGo("piece_workbench", "$piece_workbench", "Wood:10", new Vector3(2f, 1f, 1f));
        CraftingStation benchStation = Station(bench);

        GameObject ext = PieceGo("piece_workbench_ext1", "$piece_workbench_ext1", "Wood:10,Stone:4", new Vector3(1f, 0.8f, 1f));
        StationExtension extension = ext.AddComponent<StationExtension>();
        extension.m_craftingStation = benchStation;
        extension.m_maxStationDistance = 5f;

        GameObject cauldron = PieceGo("piece_cauldron", "$piece_cauldron", "Bronze:10", new Vector3(1f, 0.8f, 1f));
        CraftingStation cs = Station(cauldron);
        cs.m_fireCheckPoints = new[] { New("firecheck", cauldron.transform).transform };
        Particles(cauldron, "steam", "steam").transform.localPosition = new Vector3(0f, 0.8f, 0f);

        GameObject pit = PieceGo("fire_pit", "$piece_firepit", "Stone:5,Wood:2", new Vector3(1f, 0.3f, 1f));
        Fireplace fire = pit.AddComponent<Fireplace>();
        fire.m_fuelItem = Drop("Wood");
        fire.m_fuelAddedEffects = Fx("vfx_FireAddFuel");
        fire.m_enabledObject = New("_enabled", pit.transform);
        Particles(fire.m_enabledObject, "flames", "flames");
        Particles(fire.m_enabledObject, "smoke", "smoke");
        GameObject area = New("FireArea", fire.m_enabledObject.transform);
        int areaLayer = LayerMask.NameToLayer("effect_area");
        area.layer = areaLayer < 0 ? 0 : areaLayer;
        SphereCollider heat = area.AddComponent<SphereCollider>();
        heat.isTrigger = true;
        heat.radius = 3f;
        area.AddComponent<EffectArea>().m_type = EffectArea.Type.Heat | EffectArea.Type.Fire;
        fire.m_enabledObjectHigh = New("_enabled_high", pit.transform);
        Particles(fire.m_enabledObjectHigh, "flames_high", "flames");
        fire.m_enabledObjectLow = New("_enabled_low", pit.transform);
        Particles(fire.m_enabledObjectLow, "flames_low", "flames");
        foreach (GameObject o in new[] { fire.m_enabledObject, fire.m_enabledObjectHigh, fire.m_enabledObjectLow }) { o.SetActive(false); }

        GameObject fermenter = PieceGo("fermenter", "$piece_fermenter", "FineWood:30,Bronze:5,Resin:10", new Vector3(1f, 1f, 1f));
        Fermenter fe = fermenter.AddComponent<Fermenter>();
        fe.m_name = "$piece_fermenter";
        fe.m_topObject = Model(fermenter, "_top", new Vector3(0.9f, 0.1f, 0.9f), s_pieceMat);
        fe.m_topObject.transform.localPosition = Vector3.up;
        fe.m_fermentingObject = New("_fermenting", fermenter.transform);
        fe.m_readyObject = New("_ready", fermenter.transform);
        fe.m_outputPoint = New("outputpoint", fermenter.transform).transform;
        fe.m_outputPoint.localPosition = new Vector3(0f, 0.5f, 0.6f);
        foreach (string m in new[] { "Tasty", "HealthMinor", "StaminaMinor", "EitrMinor" })
        {
            fe.m_conversion.Add(new Fermenter.ItemConversion { m_from = Drop("MeadBase" + m), m_to = Drop("Mead" + m), m_producedItems = 6 });
        }

        Station(PieceGo("piece_MeadCauldron", "$piece_MeadCauldron", "Bronze:4", new Vector3(1f, 0.8f, 1f)));
        Station(PieceGo("piece_preptable", "$piece_preptable", "Wood:10", new Vector3(2f, 1f, 1f)));
        GameObject oven = PieceGo("piece_oven", "$piece_oven", "Stone:15,Iron:4", new Vector3(1.5f, 1.5f, 1.5f));
        CookingStation ovenStation = oven.AddComponent<CookingStation>();
        ovenStation.m_conversion.Add(new CookingStation.ItemConversion { m_from = Drop("BreadDough"), m_to = Drop("Bread"), m_cookTime = 50f });

        // The hammer builds only these eight pieces in this stub, far fewer than the game's hammer
        // offers.
        PieceTable hammer = Table("_HammerPieceTable", bench, ext, cauldron, pit, fermenter, s_byName["piece_MeadCauldron"], s_byName["piece_preptable"], oven);
        Item("Hammer", ItemType.Tool, 0f, 0f, 0f).m_itemData.m_shared.m_buildPieces = hammer;

        // The serving tray builds one serving piece per feast; it takes the feast's stack and serves the feast.
        List<GameObject> servings = new List<GameObject>();
        foreach (string f in Feasts)
        {
            GameObject p = PieceGo("piece_" + f.ToLowerInvariant(), "$item_" + f.ToLowerInvariant(), f + "_Material:1", new Vector3(0.8f, 0.15f, 0.8f));
            p.GetComponent<Piece>().m_category = Piece.PieceCategory.Feasts;
            Feast feast = p.AddComponent<Feast>();
            feast.m_foodItem = Drop(f);
            feast.m_eatEffect = Fx("sfx_eat");
            servings.Add(p);
        }
        Item("Feaster", ItemType.Tool, 0f, 0f, 0f).m_itemData.m_shared.m_buildPieces = Table("_FeasterPieceTable", servings.ToArray());

        GameObject chest = PieceGo("TreasureChest_forestcrypt", "$piece_chesttreasure", "Wood:10", new Vector3(1f, 0.6f, 0.6f));
        chest.AddComponent<Container>();
    }

    private static void BuildCreatures()
    {
        Creature("Boar", 10f, "Raspberry Blueberries Carrot Turnip MushroomYellow");
        Creature("Wolf", 80f, "RawMeat DeerMeat LoxMeat FishRaw WolfMeat");
        Creature("Lox", 1000f, "Barley Cloudberry Flax");
        Creature("Asksvin", 400f, "Vineberry Fiddleheadfern");
        Creature("Hen", 5f, "Barley Flax Carrot");

        GameObject pg = New("Player");
        pg.AddComponent<ZNetView>();
        Player player = pg.AddComponent<Player>();
        player.m_health = 25f;
        player.m_faction = Character.Faction.Players;
        player.m_consumeItemEffects = Fx("sfx_eat");
        foreach (string season in new[] { "Midsummer", "Halloween", "Yule" })
        {
            SeasonalItemGroup group = ScriptableObject.CreateInstance<SeasonalItemGroup>();
            group.name = "SeasonalItemGroup_" + season;
            player.m_seasonalItemGroups.Add(group);
        }
        Collider(pg, new Vector3(0.6f, 1.8f, 0.6f));
        Model(pg, "Visual", new Vector3(0.6f, 1.8f, 0.4f), s_itemMat);

        GameObject haldor = New("Haldor");
        haldor.AddComponent<ZNetView>();
        Trader trader = haldor.AddComponent<Trader>();
        // Haldor sells only fishing bait here, while the game's trader stocks many items.
        trader.m_items.Add(new Trader.TradeItem { m_prefab = Drop("FishingBait"), m_stack = 20, m_price = 10 });
    }

    // An animal with taming, breeding, a collider and what it eats.
    private static void Creature(string name, float health, string eats)
    {
        GameObject go = New(name);
        int layer = LayerMask.NameToLayer("character");
        go.layer = layer < 0 ? 0 : layer;
        go.AddComponent<ZNetView>();
        Character c = go.AddComponent<Character>();
        c.m_name = "$enemy_" + name.ToLowerInvariant();
        Name(c.m_name, name);
        c.m_health = health;
        MonsterAI ai = go.AddComponent<MonsterAI>();
        foreach (string e in eats.Split(' ')) { ai.m_consumeItems.Add(Drop(e)); }
        go.AddComponent<Tameable>().m_sootheEffect = Fx("vfx_creature_soothed");
        // Each animal breeds copies of itself in this stub, where the game's animals produce their
        // own young, such as piglets or wolf cubs.
        go.AddComponent<Procreation>().m_offspring = go;
        Collider(go, new Vector3(0.8f, 1f, 1.4f));
        Model(go, "Visual", new Vector3(0.8f, 1f, 1.4f), s_itemMat);
    }

    private static void Name(string key, string prefab)
    {
        if (prefab.StartsWith("piece_")) { prefab = prefab.Substring(6); }
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < prefab.Length; i++)
        {
            char c = prefab[i];
            if (c == '_') { sb.Append(' '); continue; }
            if (i > 0 && char.IsUpper(c) && !char.IsUpper(prefab[i - 1]) && prefab[i - 1] != '_') { sb.Append(' '); }
            sb.Append(sb.Length == 0 ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
        }
        if (!Names.ContainsKey(key.Substring(1))) { Names[key.Substring(1)] = sb.ToString(); }
    }

    private static GameObject New(string name, Transform parent = null)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent != null ? parent : s_root, false);
        if (parent == null) { s_all.Add(go); s_byName[name] = go; }
        return go;
    }

    private static ItemDrop Item(string name, ItemType type, float health, float stamina, float eitr)
    {
        GameObject go = New(name);
        int layer = LayerMask.NameToLayer("item");
        go.layer = layer < 0 ? 0 : layer;
        go.AddComponent<ZNetView>();
        ItemDrop drop = go.AddComponent<ItemDrop>();
        ItemDrop.ItemData.SharedData s = drop.m_itemData.m_shared;
        s.m_name = "$item_" + name.ToLowerInvariant();
        Name(s.m_name, name);
        s.m_description = s.m_name + "_description";
        // Every item gets the same white square icon instead of the game's own item art.
        s.m_icons = new[] { Sprite.Create(Texture2D.whiteTexture, new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f)) };
        s.m_itemType = type;
        // Stack sizes are set only by type here (50 for materials, 1 for tools, 20 otherwise),
        // where the game gives each item its own maximum.
        s.m_maxStackSize = type == ItemType.Material ? 50 : (type == ItemType.Tool ? 1 : 20);
        s.m_food = health;
        s.m_foodStamina = stamina;
        s.m_foodEitr = eitr;
        // Every food here lasts 1500 seconds and regenerates 2 when it gives health, where the
        // game gives each food its own burn time and regeneration.
        s.m_foodBurnTime = health + stamina + eitr > 0f ? 1500f : 0f;
        s.m_foodRegen = health > 0f ? 2f : 0f;
        Collider(go, new Vector3(0.3f, 0.2f, 0.3f));
        Model(go, "attach", new Vector3(0.3f, 0.2f, 0.3f), s_itemMat);
        return drop;
    }

    private static GameObject PieceGo(string name, string title, string resources, Vector3 size)
    {
        GameObject go = New(name);
        int layer = LayerMask.NameToLayer("piece");
        go.layer = layer < 0 ? 0 : layer;
        go.AddComponent<ZNetView>();
        Piece piece = go.AddComponent<Piece>();
        piece.m_name = title;
        Name(title, name);
        piece.m_category = Piece.PieceCategory.Crafting;
        List<Piece.Requirement> reqs = new List<Piece.Requirement>();
        foreach (string r in resources.Split(','))
        {
            string[] v = r.Split(':');
            if (s_byName.ContainsKey(v[0])) { reqs.Add(new Piece.Requirement { m_resItem = Drop(v[0]), m_amount = int.Parse(v[1]) }); }
        }
        piece.m_resources = reqs.ToArray();
        Collider(go, size);
        Model(go, "model", size, s_pieceMat);
        return go;
    }

    private static CraftingStation Station(GameObject go)
    {
        CraftingStation cs = go.AddComponent<CraftingStation>();
        cs.m_name = go.GetComponent<Piece>().m_name;
        return cs;
    }

    private static PieceTable Table(string name, params GameObject[] pieces)
    {
        PieceTable table = New(name).AddComponent<PieceTable>();
        table.m_pieces.AddRange(pieces);
        return table;
    }

    private static Recipe Recipe(string name, string item, string station, string resources)
    {
        Recipe r = ScriptableObject.CreateInstance<Recipe>();
        r.name = name;
        r.m_item = Drop(item);
        r.m_craftingStation = s_byName[station].GetComponent<CraftingStation>();
        List<Piece.Requirement> reqs = new List<Piece.Requirement>();
        foreach (string res in resources.Split(',')) { reqs.Add(new Piece.Requirement { m_resItem = Drop(res.Split(':')[0]), m_amount = int.Parse(res.Split(':')[1]) }); }
        r.m_resources = reqs.ToArray();
        return r;
    }

    private static ItemDrop Drop(string name) { return s_byName[name].GetComponent<ItemDrop>(); }

    private static EffectList Fx(params string[] prefabs)
    {
        EffectList list = new EffectList();
        list.m_effectPrefabs = System.Array.ConvertAll(prefabs, p => new EffectList.EffectData { m_prefab = s_byName[p] });
        return list;
    }

    private static void Collider(GameObject go, Vector3 size)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, size.y / 2f, 0f);
        box.size = size;
    }

    private static GameObject Model(GameObject parent, string name, Vector3 size, Material mat)
    {
        GameObject go = New(name, parent.transform);
        go.transform.localScale = size;
        go.AddComponent<MeshFilter>().sharedMesh = s_box;
        go.AddComponent<MeshRenderer>().sharedMaterial = mat;
        return go;
    }

    private static GameObject Particles(GameObject parent, string name, string material)
    {
        GameObject go = New(name, parent.transform);
        go.AddComponent<ParticleSystem>();
        go.GetComponent<ParticleSystemRenderer>().sharedMaterial = Mat(material, "Custom/Particle");
        return go;
    }

    private static Material Mat(string name, string shader)
    {
        Material m = new Material(Shader.Find(shader));
        m.name = name;
        return m;
    }

    // A unit box standing on the origin (y from 0 to 1).
    private static Mesh BoxMesh()
    {
        Mesh mesh = new Mesh();
        mesh.name = "box";
        Vector3[] v = new Vector3[8];
        for (int i = 0; i < 8; i++) { v[i] = new Vector3((i & 1) - 0.5f, (i >> 1) & 1, ((i >> 2) & 1) - 0.5f); }
        mesh.vertices = v;
        mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
        mesh.RecalculateBounds();
        return mesh;
    }
}
