using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.HttpsPolicy;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace HLTVAPI1
{
    /// <summary>
    /// Registers MVC and builds the request pipeline for the JSON controllers.
    /// </summary>
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Compatibility version 2.1 keeps MVC behaviour fixed at the 2.1 defaults: UseMvc's
            // routing, and JSON answers that carry the models' public readonly fields.
            services.AddMvc(options => options.EnableEndpointRouting = false).SetCompatibilityVersion(CompatibilityVersion.Version_2_1)
                .AddJsonOptions(options => options.JsonSerializerOptions.IncludeFields = true);
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            // The detailed exception page is shown only in Development, so stack traces stay out
            // of other environments.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // HSTS is sent only outside Development, so local browsers do not cache an
                // HTTPS-only rule for localhost.
                app.UseHsts();
            }

            // Redirection runs before MVC, so plain HTTP requests are redirected before any
            // controller is reached.
            app.UseHttpsRedirection();
            // The site writes numbers, money and month names as en-US does, so every request is
            // parsed under that culture, whatever the server's own.
            app.UseRequestLocalization("en-US");
            app.UseMvc();
        }
    }
}
