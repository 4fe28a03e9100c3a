/*
 * Gives the partial application class an explicit constructor that does nothing.
 */
using System.Windows;
using System.Windows.Controls;

namespace SqlSmash
{
    public partial class App
    {
        public App()
        {
        }
    }
}
