namespace TelnoRen.Model.Services.Email.Providers.Microsoft365;
