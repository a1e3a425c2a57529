CREATE TABLE authorization_data (
    AccessToken VARCHAR(100) NOT NULL PRIMARY KEY,
    UserId INT NOT NULL,
    AuthenticationTicket VARBINARY(8000) NOT NULL,
    ExpiresTime DATETIME NOT NULL,
    Expires BIGINT NOT NULL,
    CreateTime DATETIME NOT NULL
);
