internal class EmptyState
{
}
