/*
 * Declares an empty class with no members in the setup namespace.
 */
namespace NASSetupDelegate
{
    public class SetupFlowEnum
    {
    }
}
