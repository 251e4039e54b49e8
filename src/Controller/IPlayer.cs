namespace TalbeRia.Controller
{
    using SlimDX.DirectInput;
    using System;
    using System.Collections;
    
    
    /// <summary>
    /// Base for all local player inputs: shares one DirectInput instance and routes every key event
    /// to the engine under one lock.
    /// </summary>
    internal abstract class IPlayer
    {

        public static DirectInput DirectInputHandler = new DirectInput();
        /// <summary>
        /// Static, so presses and releases from all players reach the engine one at a time.
        /// </summary>
        private static Object dllLocker = new Object();
        
        private GameDllProcess dllProcesses;
        
        private ArrayList pendingKeys = new ArrayList();

        private Boolean playersKeysAreSeparated;
        
        protected Boolean bIsValid;
                
        protected IPlayer(GameDllProcess dllProcesses)
        {
            this.dllProcesses = dllProcesses;
            // Read once at construction; a change in the game's setting needs a new player object.
            this.playersKeysAreSeparated = dllProcesses.fctPlayersKeysAreSeparated();
        }
        
    /**
     * to use in player's key handlers.
     */
        protected void pressedGalveFenKey(GalveFenEngineKeys key) {
            lock(dllLocker) {
                    dllProcesses.fctKeyDown (this.applySeparatedKeys (key));
            }
        }

        protected void releasedGalveFenKey(GalveFenEngineKeys key) {
            lock (dllLocker) {
                dllProcesses.fctKeyUp (this.applySeparatedKeys (key));
            }
        }

        private GalveFenEngineKeys applySeparatedKeys(GalveFenEngineKeys key)
        {
            // When players share keys, second-player keys in this range are shifted down by 16
            // onto the matching first-player key. The range bounds depend on the enum order of
            // GalveFenEngineKeys.
            if (!this.playersKeysAreSeparated
                && key >= GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P2_UP && key <= GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P1_COIN3
                // dirty workaround to avoid conflicts bt Key.Space & Key.O
                && key != GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P2_START && key != GalveFenEngineKeys.GALVEFEN_ENGINEKEY_P2_COIN)
            {
                return key - 16;
            } else
                return key;
        }

        protected void addPendingButton(GalveFenEngineKeys key, Boolean pressed)
        {
            if (pressed) {
                this.pressedGalveFenKey (key);
            } else {
                this.releasedGalveFenKey (key);
            }
        }

        protected void addKeyDependingOnNetwork(GalveFenEngineKeys key, Boolean pressed)
        {
            this.addPendingButton (key, pressed);
        }

        
        public Boolean IsValid
        {
            get
            {
                return this.bIsValid;
            }
        }
        
        public abstract string GetDeviceName();
        
        public abstract string GetKeyName(int key);
        
        public abstract int GetKey(params int[] filter);
        
        public abstract void UpdateKeysFromSettings(GameSettings gameSettings);

        /**
         * used to properly restore the input device
         * when getting back from a disconnect, and
         * unable to found the original one.
         */
        public abstract Guid GetDeviceGuid();

        public abstract void Update();
        
        public abstract void Dispose();
    }
}
