// Stand-in for the ClipboardHelpers library: the player page imports its namespace and uses nothing of it.
namespace ClipboardHelpers
{
}
