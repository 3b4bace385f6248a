/*
 * Common base of the V1 command classes; it adds no members to Command.
 */
namespace QuavoTo.V1
{
    using QuavoTo;
    public class CommandV1 : Command
    {

    }
}
