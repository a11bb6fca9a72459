namespace Torrino.Shared.Web;

public enum LicenceStatus
{
    //Server exception
    Error = 0, 
    Created, 
    Live, 
    Disabled, 
    
    //Music zone is already connected
    InUse, 
    Expired, 

    //Application exception
    Exception = -1, 

    //Application - No connection to server eg in admin mode, internet down or not configured
    NoServer = -2,  

}
