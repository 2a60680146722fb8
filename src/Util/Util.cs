// EnvAudio, ClickEvent, CarInfoHUD, DriverCashHUD and Countdown import this namespace but use
// nothing from it.
namespace JALVIVIK.Util
{
}
