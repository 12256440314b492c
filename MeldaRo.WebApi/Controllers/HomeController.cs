/*
 * Returns the Index view with no model through MVC's default view lookup.
 */
using Microsoft.AspNetCore.Mvc;

namespace MeldaRo.WebApi.Controllers;

public class HomeController : Controller
{
    public IActionResult Index()
    {
        return View();
    }
}
