CREATE TABLE personales (cuit VARCHAR(11) NOT NULL, apellido NVARCHAR(60), nombre NVARCHAR(60), fecha_nacimiento VARCHAR(10));
CREATE TABLE domicilios (cuit VARCHAR(11) NOT NULL, calle NVARCHAR(100), localidad NVARCHAR(60), provincia NVARCHAR(60));
CREATE TABLE bancos (cuit VARCHAR(11) NOT NULL, banco NVARCHAR(60), cuenta VARCHAR(30));
CREATE TABLE empresas (cuit VARCHAR(11) NOT NULL, cuit_empleador VARCHAR(11), empleador NVARCHAR(100));
CREATE TABLE sociedades (cuit VARCHAR(11) NOT NULL, cuit_sociedad VARCHAR(11), sociedad NVARCHAR(100), cargo NVARCHAR(60));
CREATE TABLE consultas (fecha DATETIME DEFAULT CURRENT_TIMESTAMP, usuario NVARCHAR(60), cuit VARCHAR(11));
GO
CREATE PROCEDURE ws_idverification_bancos @pCuit VARCHAR(11) AS
SELECT * FROM bancos WHERE cuit = @pCuit;
GO
CREATE PROCEDURE ws_idverification_domicilios @pCuit VARCHAR(11) AS
SELECT * FROM domicilios WHERE cuit = @pCuit;
GO
CREATE PROCEDURE ws_idverification_empresas @pCuit VARCHAR(11) AS
SELECT * FROM empresas WHERE cuit = @pCuit;
GO
CREATE PROCEDURE ws_idverification_personales @pCuit VARCHAR(11) AS
SELECT * FROM personales WHERE cuit = @pCuit;
GO
CREATE PROCEDURE ws_idverification_sociedades @pCuit VARCHAR(11) AS
SELECT * FROM sociedades WHERE cuit = @pCuit;
GO
CREATE PROCEDURE pp @pCuit VARCHAR(11) AS
SELECT * FROM bancos WHERE cuit = @pCuit;
SELECT * FROM domicilios WHERE cuit = @pCuit;
SELECT * FROM empresas WHERE cuit = @pCuit;
SELECT * FROM personales WHERE cuit = @pCuit;
SELECT * FROM sociedades WHERE cuit = @pCuit;
GO
CREATE PROCEDURE ws_idverification_estructura_societaria @pCuit VARCHAR(11) AS
SELECT * FROM sociedades WHERE cuit_sociedad = @pCuit;
GO
CREATE PROCEDURE ws_idverification_registra_consulta @pCuit VARCHAR(11), @Usuario NVARCHAR(60) AS
INSERT INTO consultas (usuario, cuit) VALUES (@Usuario, @pCuit);
GO
CREATE PROCEDURE ws_idverification_consultas @Usuario NVARCHAR(60), @Desde DATETIME, @Hasta DATETIME AS
SELECT fecha, cuit FROM consultas WHERE usuario = @Usuario AND fecha BETWEEN @Desde AND @Hasta;
GO
