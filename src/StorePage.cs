/// <summary>
/// IAP is the only page. As the first member it is 0, the default.
/// </summary>
public enum StorePage
{
    IAP
}
