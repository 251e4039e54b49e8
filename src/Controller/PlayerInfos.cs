/*
 * Pairs a controller kind (keyboard, joystick or network) with an untyped data object, so both
 * travel together as one value.
 */
namespace TalbeRia.Controller
{
    public struct PlayerInfos
    {
        public enum PlayerControllerType {
            Keyboard,
            Joystick,
            Network
        }
        public PlayerControllerType type;
        public object data;
        
        public PlayerInfos(PlayerControllerType type, object data)
        {
            this.type = type;
            this.data = data;
        }
    }
}
