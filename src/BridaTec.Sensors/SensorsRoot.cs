/*
 * Holds an empty public class with no members.
 */
namespace BridaTec.Sensors;

public class SensorsRoot
{
}
