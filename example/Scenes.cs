/*
 * Builds each named scene in code. Every scene creates its GameObjects, adds their scripts and
 * fills the fields those scripts read. It also registers prefabs with Host, so Resources paths
 * such as Cars/MODEL resolve to builder functions. build picks the scene by name and throws on an
 * unknown one. menu and race start with applicationController, which registers the car prefabs and
 * gives ApplicationController its cars, synced data and store data; the studio scenes register the
 * same prefabs without it. Windows that scripts open later are built inactive, so a scene starts
 * by showing only its base objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

/// <summary>
/// The scenes, built in code with the objects and inspector values their scripts need, as a scene file would hold them.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Models in this order: the index sets each car's max speed in carPrefabs, and the studios
    /// receive this same array.
    /// </summary>
    public static readonly string[] carModels = { "viper_gts", "rmodena_polo", "audi_r8" };

    public static void build(string scene)
    {
        switch (scene)
        {
            case "menu": menu(); break;
            case "race": race(); break;
            case "studio": studio(false); break;
            case "tirestudio": studio(true); break;
            default: throw new ArgumentException("unknown scene: " + scene);
        }
    }

    #region Helpers
    /// <summary>
    /// SetParent with worldPositionStays false keeps the local position, rotation and scale at
    /// their defaults under the parent; a null parent leaves the object at the root. Activity is
    /// set before any component is added, so scripts added to an inactive object do not wake until
    /// it is activated.
    /// </summary>
    static GameObject make(string name, Transform parent = null, bool active = true)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// Makes a child object and returns only the new component; the object itself is reached
    /// through the component's gameObject.
    /// </summary>
    static T add<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return make(name, parent, active).AddComponent<T>();
    }

    static GameObject mainCamera()
    {
        GameObject cameraGO = make("MainCamera");
        // The MainCamera tag is what Camera.main looks up.
        cameraGO.tag = "MainCamera";
        cameraGO.AddComponent<Camera>();
        return cameraGO;
    }

    static AudioClip clip(string name)
    {
        return new AudioClip { name = name };
    }

    /// <summary>
    /// Every car gets the same two colours, the decal folders "0" and "1", one tire set whose
    /// folder is the model name, and fixed acceleration, braking and handling values; only the
    /// model and the max speed differ.
    /// </summary>
    static CarData carData(string model, float maxSpeed)
    {
        return new CarData
        {
            model = model,
            availableColors = new[] { new CarColor { color = new Color(0.8f, 0.1f, 0.1f, 1f) }, new CarColor { color = Color.white } },
            availableDecals = new[] { new CarDecal { folder = "0" }, new CarDecal { folder = "1" } },
            availableTires = new[] { new CarTire { folder = model } },
            upgradedMaxSpeed = maxSpeed,
            upgradedAcceleration = 10f,
            upgradedBraking = 20f,
            upgradedHandling = 5f,
        };
    }

    /// <summary>The car prefabs under Resources Cars/MODEL and their tires under Tires/MODEL/model.</summary>
    static List<CarData> carPrefabs()
    {
        List<CarData> cars = new List<CarData>();
        // Max speed grows by 20 per index: 180, 200 and 220 for the three models.
        for (int i = 0; i < carModels.Length; i++)
        {
            string model = carModels[i];
            CarData data = carData(model, 180f + 20f * i);
            cars.Add(data);
            // These builders run only when Host instantiates the prefab. model and data are
            // declared inside the loop, so each builder keeps its own model and data.
            Host.prefab("Tires/" + model + "/model", () => make(model + "_tire"));
            Host.prefab("Cars/" + model, () =>
            {
                GameObject car = make(model);
                CarController controller = car.AddComponent<CarController>();
                // The controller gets the same CarData object that was added to the returned list.
                controller.carData = data;
                controller.plate = "RF " + (100 + i);
                controller.plateLabel = add<TextMesh>("Plate", car.transform);
                controller.bodyRenderer = add<MeshRenderer>("Body", car.transform);
                controller.bodyRenderer.materials = new[] { new Material() };
                controller.decalRenderer = add<MeshRenderer>("Decal", car.transform);
                controller.decalRenderer.materials = new[] { new Material() };
                // Four wheel transforms, in front-left, front-right, rear-left and rear-right
                // order by name.
                controller.wheels = new[] { make("WheelFL", car.transform).transform, make("WheelFR", car.transform).transform, make("WheelRL", car.transform).transform, make("WheelRR", car.transform).transform };
                controller.shadowGameTransform = make("ShadowGame", car.transform).transform;
                controller.shadowGarageTransform = make("ShadowGarage", car.transform).transform;
                return car;
            });
        }
        return cars;
    }

    static ApplicationController applicationController()
    {
        ApplicationController app = make("ApplicationController").AddComponent<ApplicationController>();
        // Besides returning the data list, carPrefabs registers the Cars and Tires prefabs that
        // later Resources loads rely on.
        app.cars = carPrefabs();
        app.syncedData = new SyncedData { versionCode = 49 };
        // These SKUs and ids are the same ones that store and ticketStore give their packs.
        app.storedata = new StoreData
        {
            coinPacks = new List<CoinPackData>
            {
                new CoinPackData { sku = "coins_1", coins = 5000, price = "$0.99" },
                new CoinPackData { sku = "coins_2", coins = 30000, price = "$4.99", discount = 20, popular = true },
                new CoinPackData { sku = "coins_3", coins = 80000, price = "$9.99", discount = 40, advantage = true, adFree = true },
            },
            ticketPacks = new List<TicketPackData>
            {
                new TicketPackData { id = "tickets_1", ticket = 10, price = "$1.99" },
                new TicketPackData { id = "tickets_2", ticket = 40, price = "$5.99", adFree = true },
            },
        };
        return app;
    }
    #endregion

    static void menu()
    {
        applicationController();

        GameObject cameraGO = mainCamera();
        // Turned 180 degrees about Y, so the menu camera faces along negative Z.
        cameraGO.transform.localEulerAngles = new Vector3(0f, 180f, 0f);

        MenuController menu = make("Menu").AddComponent<MenuController>();
        // A single screen, CarSelect, starts active, while the starter pack icon starts hidden.
        menu.screens = new[] { make("CarSelect", menu.transform) };
        menu.starterPackIcon = make("StarterPackIcon", menu.transform, false);

        SharedMenusController shared = make("SharedMenus").AddComponent<SharedMenusController>();
        shared.coinsLabel = add<Text>("Coins", shared.transform);
        shared.ticketsLabel = add<Text>("Tickets", shared.transform);
        shared.storeButton = make("StoreButton", shared.transform);

        MenuSoundController sound = make("Sound").AddComponent<MenuSoundController>();
        // Two pools keyed by AudioType; the click pool holds two clips and the purchase pool one,
        // both with minInterval 0.05.
        sound.pools = new[]
        {
            new AudioPool { name = "click", type = AudioType.UI_CLICK, clips = new[] { clip("click_1"), clip("click_2") }, minInterval = 0.05f },
            new AudioPool { name = "purchase", type = AudioType.UI_PURCHASE, clips = new[] { clip("purchase") }, minInterval = 0.05f },
        };

        store();
        ticketStore();
        starterPack();

        MiniGameController miniGame = make("MiniGame").AddComponent<MiniGameController>();
        miniGame.container = make("Window", miniGame.transform, false);

        PopupController popup = make("Popup").AddComponent<PopupController>();
        popup.container = make("Window", popup.transform, false);
        popup.titleLabel = add<Text>("Title", popup.container.transform);
        popup.messageLabel = add<Text>("Message", popup.container.transform);
        popup.buttonsContainer = make("Buttons", popup.container.transform).transform;
        // The object Host.prefab returns is kept as the popup's button template; each button
        // carries an Image and a Text.
        popup.buttonPrefab = Host.prefab(null, () =>
        {
            GameObject button = make("Button");
            button.AddComponent<Image>();
            button.AddComponent<Text>();
            return button;
        });

        LoadingController loading = make("Loading").AddComponent<LoadingController>();
        loading.container = make("Window", loading.transform, false);

        FreeCarPopupController freeCar = make("FreeCarPopup").AddComponent<FreeCarPopupController>();
        freeCar.container = make("Window", freeCar.transform, false);
        freeCar.carImage = add<RawImage>("Car", freeCar.container.transform);
        freeCar.durationLabel = add<Text>("Duration", freeCar.container.transform);

        MultiPlayerRenderCamera render = make("RenderCamera").AddComponent<MultiPlayerRenderCamera>();
        // The render camera sits on the same object and is disabled, so Unity does not draw it
        // every frame; it renders only when called directly.
        render.renderCamera = render.gameObject.AddComponent<Camera>();
        render.renderCamera.enabled = false;
        render.carPosition = make("CarPosition", render.transform).transform;

        BillboardController billboard = make("Billboard").AddComponent<BillboardController>();
        billboard.boxCollider = billboard.gameObject.AddComponent<BoxCollider>();
        // The billboard starts with its collider off and its board hidden. The board's mesh has
        // two material slots, and the name text is a child of the board.
        billboard.boxCollider.enabled = false;
        billboard.billboard = make("Board", billboard.transform, false);
        billboard.meshRenderer = billboard.billboard.AddComponent<MeshRenderer>();
        billboard.meshRenderer.materials = new[] { new Material(), new Material() };
        billboard.textMesh = add<TextMesh>("Name", billboard.billboard.transform);
    }

    static void store()
    {
        StoreController store = make("Store").AddComponent<StoreController>();
        // The window starts hidden with the paid tab showing: the paid tab's highlight is on, the
        // free tab is hidden, its highlight is off and its label is greyed.
        store.storeGO = make("Window", store.transform, false);
        Transform window = store.storeGO.transform;
        store.paidTabGO = make("PaidTab", window);
        store.freeTabGO = make("FreeTab", window, false);
        store.paidTabButtonHighlight = add<Image>("PaidTabHighlight", window);
        store.paidTabButtonLabel = add<Text>("PaidTabLabel", window);
        store.paidTabButtonLabel.text = "COINS";
        store.freeTabButtonHighlight = add<Image>("FreeTabHighlight", window);
        store.freeTabButtonHighlight.enabled = false;
        store.freeTabButtonLabel = add<Text>("FreeTabLabel", window);
        store.freeTabButtonLabel.text = "FREE";
        store.freeTabButtonLabel.color = new Color(0.67f, 0.67f, 0.67f, 1f);
        store.freeOffersContainer = make("Offers", store.freeTabGO.transform).transform;
        store.noOffersLeftGO = make("NoOffers", store.freeTabGO.transform, false);

        // Builds one pack per SKU under the paid tab. Each CoinPack is created with new rather
        // than added as a component, and holds the pack's labels and flag objects.
        string[] skus = { "coins_1", "coins_2", "coins_3" };
        store.coinPacks = new CoinPack[skus.Length];
        for (int i = 0; i < skus.Length; i++)
        {
            GameObject pack = make("Pack" + (i + 1), store.paidTabGO.transform);
            CoinPack coinPack = new CoinPack { sku = skus[i], container = pack };
            coinPack.coinsLabel = add<Text>("Coins", pack.transform);
            coinPack.priceLabel = add<Text>("Price", pack.transform);
            coinPack.extraGO = make("Extra", pack.transform);
            coinPack.extraLabel = add<Text>("Label", coinPack.extraGO.transform);
            coinPack.adFreeGO = make("AdFree", pack.transform);
            coinPack.discountGO = make("Discount", pack.transform);
            coinPack.discountLabel = add<Text>("Label", coinPack.discountGO.transform);
            store.coinPacks[i] = coinPack;
        }

        // Free offers are cloned from this template. FreeOffer.newOffer fills titleLabel and
        // coinsLabel, so both must be set here.
        store.freeOfferPrefab = Host.prefab(null, () =>
        {
            GameObject offer = make("FreeOffer");
            FreeOffer freeOffer = offer.AddComponent<FreeOffer>();
            freeOffer.container = offer;
            freeOffer.titleLabel = add<Text>("Title", offer.transform);
            freeOffer.coinsLabel = add<Text>("Coins", offer.transform);
            return offer;
        });
    }

    static void ticketStore()
    {
        TicketStoreController ticketStore = make("TicketStore").AddComponent<TicketStoreController>();
        ticketStore.container = make("Window", ticketStore.transform, false);
        // Two ticket packs, each with a count label and a price label, under the hidden window.
        string[] ids = { "tickets_1", "tickets_2" };
        ticketStore.ticketPacks = new TicketPack[ids.Length];
        for (int i = 0; i < ids.Length; i++)
        {
            GameObject pack = make("Pack" + (i + 1), ticketStore.container.transform);
            ticketStore.ticketPacks[i] = new TicketPack { id = ids[i], container = pack, countLabel = add<Text>("Count", pack.transform), priceLabel = add<Text>("Price", pack.transform) };
        }
    }

    static void starterPack()
    {
        StarterPackController starterPack = make("StarterPack").AddComponent<StarterPackController>();
        // The controller is disabled when built, so its Update does not run until something
        // enables it; its window also starts hidden.
        starterPack.enabled = false;
        starterPack.container = make("Window", starterPack.transform, false);
        Transform window = starterPack.container.transform;
        starterPack.carImage = add<RawImage>("Car", window);
        starterPack.coinLabel = add<Text>("Coins", window);
        starterPack.ticketLabel = add<Text>("Tickets", window);
        starterPack.priceLabel = add<Text>("Price", window);
        starterPack.oldPriceLabel = add<Text>("OldPrice", window);
        starterPack.timeLeftLabel = add<Text>("TimeLeft", window);
    }

    static void race()
    {
        applicationController();

        // GameController's Awake loads Cars/MODEL from Resources, which resolves through the
        // prefabs that applicationController registered just above.
        make("GameController").AddComponent<GameController>();

        LoadingController loading = make("Loading").AddComponent<LoadingController>();
        loading.container = make("Window", loading.transform, false);

        TrafficController traffic = make("Traffic").AddComponent<TrafficController>();
        // Four lanes at x -6, -2, 2 and 6. Sixteen AI cars are parked at z -200 under Traffic,
        // each with a body renderer and with hidden stop lights and signals.
        traffic.lanePositions = new[] { -6f, -2f, 2f, 6f };
        for (int i = 0; i < 16; i++)
        {
            GameObject car = make("AICar" + i, traffic.transform);
            car.transform.localPosition = new Vector3(0f, 0f, -200f);
            AIController ai = car.AddComponent<AIController>();
            ai.renderers = new Renderer[] { add<MeshRenderer>("Body", car.transform) };
            ai.stopLights = make("StopLights", car.transform, false);
            ai.signalLights = make("Signals", car.transform, false);
        }

        GameObject cameraGO = mainCamera();
        cameraGO.transform.localPosition = new Vector3(0f, 3f, -6f);
        // The camera sits 3 up and 6 behind the origin, and the steering wheel hangs 1 below and 2
        // ahead of it.
        SteeringWheel steeringWheel = cameraGO.AddComponent<SteeringWheel>();
        steeringWheel.wheelTransform = make("Wheel", cameraGO.transform).transform;
        steeringWheel.wheelTransform.localPosition = new Vector3(0f, -1f, 2f);
    }

    /// <summary>The icon studios: the tool on the main camera, an object named carPos, the car or tire prefabs.</summary>
    static void studio(bool tires)
    {
        // Registers the Cars and Tires prefabs for every model in carModels.
        carPrefabs();
        GameObject cameraGO = mainCamera();
        cameraGO.transform.localPosition = new Vector3(0f, 1f, -5f);
        make("carPos");
        if (tires)
        {
            foreach (string model in carModels)
                System.IO.Directory.CreateDirectory("Assets/Resources/Tires/" + model);
            cameraGO.AddComponent<TireStudio>().cars = carModels;
        }
        else
            cameraGO.AddComponent<Studio>().cars = carModels;
    }
}
