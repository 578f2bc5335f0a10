/*
 * Declares the WPF application class; its empty constructor adds no setup.
 */
using Amazon;
using System.Windows; 

namespace RekoAdule
{
    public partial class App : Application
    {
        public App()
        {

        }
    }
}
