namespace ColoringLuna
{
    /// <summary>
    /// The launch view's game list (on SelectUICanvas).
    /// </summary>
    public class LaunchSelectViewController : ViewController
    {
        private void Start()
        {
            StartScene("LaunchView");
        }
    }
}
