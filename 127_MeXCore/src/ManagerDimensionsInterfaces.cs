/*
 * Layered view capabilities: settings editing, then zoom, flip and fit, then rotation and aspect
 * setters.
 */
namespace MeXCore
{
  internal interface Manager0D
  {
    void editSettings();
  }

  internal interface Manager1D : Manager0D
  {
    double zoomInOneUnit();
    double zoomOutOneUnit();
    double zoomByValue( double pct );

    void flipHorizontal();
    void flipVertical();

    void fitToScreen();
  }

  internal interface Manager2D : Manager1D, Manager0D
  {
    double rotateCWOneUnit();
    double rotateCCWOneUnit();
    double rotateByValue( int angle );

    double setAspectX( double aspectX );
    double setAspectY( double aspectY );
  }
}
